/*
 * Holds the persisted settings and links them to the three panel controllers found under
 * MainCanvas in Awake. Save first has each controller copy its state into MyGameData, then writes
 * that object with BinaryFormatter to Saves/SaveState under Application.dataPath. Load reads it
 * back through a binder that limits which types may be created. It falls back to default GameData
 * when the file is missing or unreadable, then pushes the data out to the controllers. The class
 * also provides debug logging helpers that drop out of builds without DEBUG, plus a fixed palette
 * mapping ColorCode values to colours and back.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public class GlobalUtilities : MonoBehaviour
{

    /// <summary>
    /// Children 1, 2 and 3 of MainCanvas. Save, Load and both state methods go through these, so
    /// Awake must have run before any of them.
    /// </summary>
    private InputDefinitionController InputDefinitionControllerScript;
    private SurfaceDefinitionController SurfaceDefinitionControllerScript;
    private GeneticsController GeneticsControllerScript;

    public Gradient GradientRed;
    public Gradient GradientBlue;

    public enum ColorCode
    {
        White,
        Grey,
        DarkGrey,
        Orange,
        Yellow,
        Green,
        Celest,
        Blue,
        Pink,
        Purple,
        Red,
        Black,
        BlackTrans,
        Transparent,
        None
    }

    public enum Severities
    {

        Info,
        Warning,
        Error,
        ClearAll

    }
    
    /// <summary>
    /// Serialised as one object, so every field type has to pass SaveStateBinder to be read back.
    /// The constructor supplies the defaults used when no save exists or loading fails.
    /// </summary>
    [Serializable]
    public class GameData
    {
        public string ImagesPosition;
        public List<MnesicSurfaceContainer.MnesicSurface> KeptSurfaces;

        //Input Definition
        public int StepsPerFrame;
        public int XSize;
        public int YSize;
        public int ZSize;
        public int AngleBins;

        public MnesicSurfaceContainer.ActivationFunctions ActivationFunction;
        public float ActivationThreashold;
        public int MaxActivationEndurance;
        public int MinRefractory;
        public int MaxRefractory;
        public float CurrentDensityMagnitude;

        //Genetics
        //Proportions
        public float Crossover;
        public float Mutation;
        public float MutationStrength;
        public float Copy;
        public float New;

        //Opitimisation

        public int ScoreFunction;
        public float[] ScoreParams;
        public int Population;
        public int Generations;
        public int Threads;
        public int Streams;

        public bool CPUNGPU;

        public GameData()
        {

            KeptSurfaces = new List<MnesicSurfaceContainer.MnesicSurface>();

            StepsPerFrame = 20;

            XSize = 3;
            YSize = 3;
            ZSize = 3;
            AngleBins = 36;

            ActivationFunction = MnesicSurfaceContainer.ActivationFunctions.Linear;
            ActivationThreashold = 0.5f;
            MaxActivationEndurance = 20;

            MinRefractory = 3;
            MaxRefractory = 10;

            CurrentDensityMagnitude = 1f;

            Crossover = 10.0f;
            Mutation = 40.0f;
            MutationStrength = 20.0f;
            Copy = 20.0f;
            New = 30.0f;

            ScoreFunction = 1;

            // Starts as four zeros.
            ScoreParams = new float[4];

            Population = 50;
            Generations = 5;

            Threads = 4;
            Streams = 3;

            CPUNGPU = true;


        }



    }

    //Restricts what a save file may instantiate when it is read back
    private sealed class SaveStateBinder : SerializationBinder
    {
        /// <summary>
        /// Resolves the type from its assembly and type name without throwing. An unknown or
        /// disallowed type raises SerializationException, which Load catches and replaces with
        /// default data.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type Found = Type.GetType(typeName + ", " + assemblyName, false);
            if (Found == null || !IsAllowed(Found))
            {
                throw new SerializationException("Type not allowed in save state: " + typeName);
            }
            return Found;
        }

        /// <summary>
        /// Arrays are judged by their element type, and generic types only pass if every type
        /// argument and the open definition pass. Example: List&lt;MnesicSurface&gt; is accepted
        /// because MnesicSurface lives in the game's assembly and List`1 is in
        /// System.Collections.Generic of the core library.
        /// </summary>
        private static bool IsAllowed(Type T)
        {
            if (T.IsArray)
            {
                return IsAllowed(T.GetElementType());
            }

            if (T.IsGenericType)
            {
                foreach (Type Arg in T.GetGenericArguments())
                {
                    if (!IsAllowed(Arg))
                    {
                        return false;
                    }
                }
                T = T.GetGenericTypeDefinition();
            }

            if (T.IsPrimitive || T.IsEnum || T == typeof(string) || T == typeof(decimal) || T == typeof(DateTime))
            {
                return true;
            }

            if (T.Assembly == typeof(GameData).Assembly || T.Assembly == typeof(MnesicSurfaceContainer.MnesicSurface).Assembly)
            {
                return true;
            }

            // Only structs from that assembly, such as Vector3; its classes stay excluded.
            if (T.IsValueType && T.Assembly == typeof(Vector3).Assembly)
            {
                return true;
            }

            return T.Assembly == typeof(object).Assembly && T.Namespace == "System.Collections.Generic";
        }
    }

    /// <summary>
    /// Replaced wholesale by Load, and filled by CollectStateData before Save writes it.
    /// </summary>
    public GameData MyGameData;

    void Awake()
    {

        this.InputDefinitionControllerScript = GameObject.Find("MainCanvas").transform.GetChild(1).GetComponent<InputDefinitionController>();
        this.SurfaceDefinitionControllerScript = GameObject.Find("MainCanvas").transform.GetChild(2).GetComponent<SurfaceDefinitionController>();
        this.GeneticsControllerScript = GameObject.Find("MainCanvas").transform.GetChild(3).GetComponent<GeneticsController>();
    }

    void Update()
    {
    }

    public void Save()
    {
        // The directory is created on first save, and every save goes to the same fixed file name.
        string HomePath = Application.dataPath+ "/Saves";

        try
        {
            // Controllers copy their current values in first, so the file reflects the UI at the
            // moment of saving; any exception here or during the write is reported to the console
            // as an error.
            this.CollectStateData ();
            FileStream MyStream;

            if (!Directory.Exists(HomePath))
            {
                Directory.CreateDirectory (HomePath);
            }


            if (!File.Exists (HomePath + "/SaveState")) 
            {
                MyStream = File.Create (HomePath + "/SaveState");
            } 
            else 
            {
                MyStream = File.OpenWrite (HomePath + "/SaveState");
            }

            

            BinaryFormatter Bf = new BinaryFormatter ();
            using (MyStream)
                Bf.Serialize (MyStream, this.MyGameData);
            MyStream.Close ();
            this.GeneticsControllerScript.AppendToConsole ("State saved successfully.", Severities.Info,0);

        }
        catch (Exception E) 
        {
            this.GeneticsControllerScript.AppendToConsole ("State not saved: " + E.Message, Severities.Error);
        }
    }

    public void Load()
    {
        string HomePath = Application.dataPath+ "/Saves";

        // A missing file is not an error: defaults are created and still applied below.
        if (!File.Exists(HomePath + "/SaveState"))
        {

            this.MyGameData = new GameData ();

        }

        else
        {
            try
            {

                using (FileStream MyStream = File.OpenRead (HomePath + "/SaveState")) 
                {

                    BinaryFormatter Bf = new BinaryFormatter ();
                    // The binder limits which types a save file can make the formatter create.
                    Bf.Binder = new SaveStateBinder ();
                    this.MyGameData = Bf.Deserialize (MyStream) as GameData;
                    MyStream.Close ();

                }



            }
            catch (Exception) 
            {
                // Any read or binding failure, including a rejected type, falls back to defaults
                // without a message.
                this.MyGameData = new GameData ();
            }

        }
        // Runs in every branch, so the controllers receive either the loaded data or the defaults.
        this.ApplyStateData ();
    }


    public void ApplyStateData()
    {

        /*  This function is responsible for putting the prameters of the game and its state 
         *  into the appropriate places
         * 
         */

        if (this.MyGameData.ImagesPosition == null)
        {
            // When no image folder is stored, the data path is used.
            this.MyGameData.ImagesPosition = Application.dataPath;
        }
        // Same panel order as CollectStateData: input, surface, genetics.
        this.InputDefinitionControllerScript.ApplyStateData ();
        this.SurfaceDefinitionControllerScript.ApplyStateData ();
        this.GeneticsControllerScript.ApplyStateData ();



    }

    private void CollectStateData()
    {
      

        this.InputDefinitionControllerScript.CollectStateData ();
        this.SurfaceDefinitionControllerScript.CollectStateData ();
        this.GeneticsControllerScript.CollectStateData ();

    }



    /// <summary>
    /// Conditional("DEBUG") removes calls, arguments included, from code compiled without the DEBUG
    /// symbol.
    /// </summary>
    [Conditional("DEBUG")]
    public static void MY_PRINTF(string ToPrint)
    {
        UnityEngine.Debug.Log ("MYLOG                        : " + ToPrint);
    }

    [Conditional("DEBUG")]
    public static void MY_PRINTF_EXCEPTIONS(int ID,Exception e, GeneticsController iGeneticsControllerScrpt)
    {
        
        string ErrorString = " Exception ID :" + ID + "----- Message : " + e.Message + "----- File Name : " + GetFile(e) + "----- Line Number : " + GetLine(e) + "----- Trace : " + GetTrace(e);
        UnityEngine.Debug.Log ("MYLOG           EXCEPTION       : " + ErrorString);
        if (iGeneticsControllerScrpt != null)
        {
            iGeneticsControllerScrpt.AppendToConsole ("State saved successfully.", Severities.Error,0);
        }
    }

    /// <summary>
    /// Frame 0 is the method where the exception was thrown; the line is 0 when no debug
    /// information is available.
    /// </summary>
    public static int GetLine(Exception E)
    {
        var Stack = new StackTrace (E, true);
        var Frame = Stack.GetFrame (0);
        return Frame.GetFileLineNumber ();

    }

    /// <summary>
    /// Same first frame as GetLine; the file name is null without debug information.
    /// </summary>
    public static string GetFile(Exception E)
    {
        StackTrace Stack = new StackTrace (E, true);
        StackFrame Frame = Stack.GetFrame (0);
        return Frame.GetFileName ();

    }

    public static string GetTrace(Exception E)
    {
        StackTrace Stack = new StackTrace (E, true);

        return Stack.ToString();

    }

    public Color GetColor(ColorCode Code, float Transparency = 1)
    {
        // Transparency is turned into a whole 0–255 alpha and back, so it is truncated to steps of
        // 1/255; e.g. 0.5 gives 127, an alpha of about 0.498.
        int Alpha = (int)(255f * Transparency);
        switch (Code)
        {   
            case ColorCode.Grey:
                return new Color(100.0f/255.0f,100.0f/255.0f,100.0f/255.0f,Alpha / 255.0f);
            case ColorCode.DarkGrey:
                return new Color(50.0f / 255.0f,50.0f/255.0f,50.0f/255.0f,Alpha / 255.0f);
            case ColorCode.White:
                return new Color(1,1,1,Alpha/255.0f);
            case ColorCode.Red:
                return new Color(255.0f/255.0f, 0, 0, Alpha / 255.0f);
            case ColorCode.Pink:
            return new Color(255.0f / 255.0f, 0, 204.0f / 255.0f, Alpha / 255.0f);
            case ColorCode.Purple:
                return new Color(192.0f/255.0f, 0, 255.0f/255.0f, Alpha / 255.0f);
            case ColorCode.Blue:
                return new Color(18.0f/255.0f, 0, 255.0f/255.0f, Alpha / 255.0f);
            case ColorCode.Celest:
                return new Color(0, 255.0f/255.0f, 246.0f/255.0f, Alpha / 255.0f);
            case ColorCode.Green:
                return new Color(30.0f/255.0f, 255.0f/255.0f, 0, Alpha / 255.0f);
            case ColorCode.Yellow:
                return new Color(255.0f/255.0f, 246.0f/255.0f, 0, Alpha / 255.0f);
            case ColorCode.Orange:
                return new Color(255.0f/255.0f, 125.0f/255.0f, 0, Alpha / 255.0f);
            case ColorCode.Black:
                return new Color(0,0,0,Alpha / 255.0f);
            case ColorCode.BlackTrans:
                // Fixed alpha; Transparency is ignored for this code.
                return new Color(0, 0, 0, 0.7058824f);
            default:
            // Transparent and None both land here as fully transparent black.
            return new Color(0,0,0,0.0f);

        }
    }

    /// <summary>
    /// Every candidate except Transparent is built with alpha 1, so only opaque palette colours
    /// match; BlackTrans or any other alpha gives None. Unity's Color comparison tolerates tiny
    /// float differences.
    /// </summary>
    public ColorCode GetColorIndex(Color MyColor)
    {
        if (MyColor == new Color(100.0f / 255.0f, 100.0f / 255.0f, 100.0f / 255.0f))
        {
            return ColorCode.Grey;
        }
        if (MyColor == new Color(50.0f / 255.0f, 50.0f / 255.0f, 50.0f / 255.0f))
        {
            return ColorCode.DarkGrey;
        }
        if (MyColor == new Color(1, 1, 1))
        {
            return ColorCode.White;
        }
        if (MyColor == new Color(255.0f / 255.0f, 0, 0))
        {
            return ColorCode.Red;
        }
        if (MyColor == new Color(255.0f / 255.0f, 0, 204.0f / 255.0f))
        {
            return ColorCode.Pink;
        }
        if (MyColor == new Color(192.0f / 255.0f, 0, 255.0f / 255.0f))
        {
            return ColorCode.Purple;
        }
        if (MyColor == new Color(18.0f / 255.0f, 0, 255.0f / 255.0f))
        {
            return ColorCode.Blue;
        }
        if (MyColor == new Color(0, 255.0f / 255.0f, 246.0f / 255.0f))
        {
            return ColorCode.Celest;
        }
        if (MyColor == new Color(30.0f / 255.0f, 255.0f / 255.0f, 0))
        {
            return ColorCode.Green;
        }
        if (MyColor == new Color(255.0f / 255.0f, 246.0f / 255.0f, 0))
        {
            return ColorCode.Yellow;
        }
        if (MyColor == new Color(255.0f / 255.0f, 125.0f / 255.0f, 0))
        {
            return ColorCode.Orange;
        }
        // Black is checked before Transparent, which differs from it only in alpha.
        if (MyColor == new Color(0, 0, 0))
        {
            return ColorCode.Black;
        }
        if (MyColor == new Color(0, 0, 0, 0))
        {
            return ColorCode.Transparent;
        }
        return ColorCode.None;
    }
 
}
