/*
 * Shows a help sentence for the UI object under the pointer and tells MouseOperations what kind of
 * object that is. ObjectHovered first switches the mouse state, then maps the hovered object's
 * name to a fixed sentence and writes it into the Text on TextObject. ObjectUnhovered puts back a
 * fixed title line and resets the mouse state. The names are the same GameObject names that
 * GuiButtonClickController dispatches on, so a renamed object loses both its action and its
 * tooltip. Start must have fetched MouseOperations from the same GameObject before either method
 * is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class HoverController : MonoBehaviour
{
    /// <summary>
    /// Must carry a UI Text component. Both public methods write its text, and a missing component
    /// makes them throw.
    /// </summary>
    public GameObject TextObject;
    /// <summary>
    /// Fetched from this GameObject in Start, so MouseOperations has to sit on the same object as
    /// this controller.
    /// </summary>
    MouseOperations MouseOpsScript;

    public void Start()
    {
        MouseOpsScript = GetComponent<MouseOperations>();
    }
    
    /// <summary>
    /// The mouse state is set before the text, so the pointer state is updated even for a name with
    /// no tooltip. An unknown name shows a fallback sentence instead of keeping the previous text.
    /// </summary>
    public void ObjectHovered(GameObject CurrObject)
    {
        // Starts empty, but every case, default included, assigns a non-empty sentence, so this
        // method never leaves the Text blank.
        string text = string.Empty;

        ChangeMouseState(CurrObject);

        // Case labels must match GameObject names exactly, including letter case. Several pairs
        // share a sentence, such as the up and down buttons or the matching preview and compare
        // playback controls.
        switch(CurrObject.name)
        {
            case "ButtonInputDefinition":
                text = "Define the input to the surface, or import a previously exported input.";
                break;
            case "ButtonMnesicSurface":
                text = "Define the base Mnesic surface.";
                break;
            case "ButtonGeneticParams":
                text = "Define the Genetics. Most of the work is done Here.";
                break;
            case "ButtonPreview":
                text = "Preview a surface.";
                break;
            case "ButtonCompare":
                text = "Compare two surfaces.";
                break;
            case "ButtonExport":
                text = "Export your data in various formats.";
                break;
            case "HoverTextArea":
                text = "That's me....";
                break;
            case "ButtonInfo":
                text = "Open the Documentation. make sure you have read most of it.";
                break;
            case "ButtonExit":
                text = "Exit without saving. Save state from the button on the left.";
                break;
            case "ButtonSave":
                // The save folder is appended to Application.dataPath each time this text is
                // built, so the shown path follows the running build's data folder.
                text = "This will save the state of the system. Input object and current population is not included in the save. Save Location : " + Application.dataPath + "/Saves";
                break;
            case "Input_FolderInput":
                text = "The folder containing your input files.";
                break;
            case "Input_Status":
                text = "The status of the selected element.";
                break;
            case "Input_Format":
                text = "The format of the image selected.";
                break;
            case "Input_Dimention":
                text = "The dimentions of the image selected.";
                break;
            case "Input_FramesCount":
                text = "the total number of images selected.";
                break;
            case "Input_StepsPerFrame":
                // The range in parentheses is only shown to the user; nothing here checks the
                // value that is entered.
                text = "(0 < INT < 1000) Simulation steps that each frame will stay as input.";
                break;
            case "Input_TotalSteps":
                text = "Total steps that the simulation will last. If this is zero, then you need to define the input.";
                break;
            case "Surface_TotalSteps":
                // Uses the same sentence as Input_TotalSteps, so the surface panel's step count is
                // explained the same way as the input panel's.
                text = "Total steps that the simulation will last. If this is zero, then you need to define the input.";
                break;
            case "Input_FolderContents":
                text = "The contents of the selected folder. Tick an image to selected for the simulation.";
                break;
            case "Input_SelectedImages":
                text = "List of images that will take part in the simulation.";
                break;
            case "Input_SelectAll":
                text = "Select-Deselect all supported Images.";
                break;
            case "Input_UpButton":
                text = "Rearange the selected Image.";
                break;
            case "Input_DownButton":
                text = "Rearange the selected Image.";
                break;
            case "Input_RecycleButton":
                text = "Reset Input Object.";
                break;
            case "Input_KeepButton":
                text = "Create Input Object from current Images.";
                break;
            case "Surface_XSize":
                text = "(0 < INT < 1000) The size of the surface in the X dimention. (try to keep it low).";
                break;
            case "Surface_YSize":
                text = "(0 < INT < 1000) The size of the surface in the Y dimention. (try to keep it low).";
                break;
            case "Surface_ZSize":
                text = "(0 < INT < 1000) The size of the surface in the Z dimention. (try to keep it low).";
                break;
            case "Surface_ActivationFunction":
                text = "The form that the activation will have. Choose between Impulse, linear and quadratic. This is global and not modifiable genetically.";
                break;
            case "Surface_MaxActivationEndurance":
                text = "(3 <= INT <= 100) The maximum number of steps the activation function will endure.";
                break;
            case "Surface_MinMaxRefractory":
                text = "(0 < INT <= INT <= 100) The minimum and maximum numbers of steps That represent the refractory period.";
                break;
            case "Surface_ActivationThreshold":
                text = "(0 <= FLOAT < 1) The threshold that the sum of the inputs of a neuron have to pass in order for the neuron to activate. This is the default value. Will be modified genetically.";
                break;
            case "Surface_AngleDistributionBins":
                text = "(0 < INT <= 36) Bins used for the angle Distribution of the activation source. This is global and not modifiable genetically.";
                break;
            case "Surface_MaxConsumption":
                text = "(0 <= FLOAT <= 1) The maximum energy consumption of a neuron. 1 means that the neuron is able to be active throughout the sequence. This is the default value. Will be modified genetically.";
                break;
            case "Surface_CurrentDensityMagnitude":
                text = "(0 < FLOAT <= 1) The maximum current during an activation phase. This is the default value. Will be modified genetically.";
                break;
            case "Surface_TotalNeurons":
                // The text describes the total as the product of the three sizes; for example, 10
                // by 10 by 5 gives 500 neurons.
                text = "Plain multiplication of the 3D sizes.";
                break;
            case "Surface_MemoryPerNeuron":
                text = "Rough estimation of the bytes one neuron will occupy in memory.";
                break;
            case "Surface_MemoryPerSurface":
                // The three memory fields use different units: bytes per neuron, kB per surface
                // and MB for the whole population.
                text = "Rough estimation of the kBs that one Surface will occupy in memory.";
                break;
            case "Surface_TotalMemory":
                text = "Rough estimation of the MBs that the whole population will occupy in memory.";
                break;
            case "Surface_GPUCard":
                text = "The GPU device found on your system that is CUDA compatible.";
                break;
            case "Surface_GPUDrivers":
                text = "Your GPU Driver version.";
                break;
            case "Surface_Message":
                text = "Details about whether you can use GPU acceleration on your system.";
                break;
            case "Surface_DeviceSelection":
                text = "Select normal CPU or GPU acceleration.";
                break;
            case "Surface_Streams":
                text = "(1 <= INT <= 10) Streams to use in the GPU device. This is the analog to the threads for CPUs. If you notice performance degradation or instabilities, you might have to reduce it a bit.";
                break;
            case "Genetics_Crossover":
                text = "Percentage of next generation due to crossovering.";
                break;
            case "Genetics_Mutation":
                text = "Percentage of next generation due to Mutation.";
                break;
            case "Genetics_MutationStrength":
                text = "Percentage of mutation per neuron.";
                break;
            case "Genetics_Copy":
                text = "Percentage of next generation due to Copying.";
                break;
            case "Genetics_New":
                text = "Percentage of next generation Generated randomly.";
                break;
            case "Genetics_ScoreFunction":
                text = "The score function used to sort the surfaces. Please Consult the documentation.";
                break;
            case "Genetics_Population":
                text = "(5 <= INT <= 1000) The Population of one generation.";
                break;
            case "Genetics_Generations":
                text = "(1 <= INT <= 1000) Generations will run after 'Play' button is pressed.";
                break;
            case "Genetics_Threads":
                text = "(1 <= INT <= 50) Number of threads to launch. If bigger than population, then population count will be used.";
                break;
            case "Genetics_Console":
                text = "This is the output console. Keep an eye on the messages.";
                break;
            case "Genetics_SurfacesVolatile":
                text = "Surfaces currently present in the whole population.";
                break;
            case "Genetics_SurfacesKept":
                text = "Surfaces kept aside for further analysis.";
                break;
            case "Genetics_KeptSurfaceMessage":
                text = "Type in a comment about the surface selected.";
                break;
            case "Genetics_ResetFromExample":
                text = "Starts the generation with clones of the selected surface. Do not reset afterwards.";
                break;
            case "Genetics_ResetPopulation":
                text = "Resets the population with fresh new surfaces.";
                break;
            case "Genetics_StepButton":
                text = "This will launch only one Generation.";
                break;
            case "Genetics_StartStopButton":
                text = "This will start the algorithm for all the generations asked.";
                break;
            case "Genetics_LanguageSelection":
                text = "Select between C++ and C#. Check performance differences.";
                break;
            case "Genetics_CurrentGeneration":
                text = "Generations run after the last reset.";
                break;
            case "Genetics_HighestScore":
                text = "The highest score in the current population.";
                break;
            case "Genetics_SurfaceEnergy":
                text = "Total and average Electric energy.";
                break;
            case "Genetics_SurfaceConsumption":
                text = "Total and average consumption.";
                break;
            case "Genetics_SurfaceDistance":
                text = "Average distance between sources.";
                break;
            case "Genetics_SurfaceSourcesCount":
                text = "Total and average source count.";
                break;
            case "Genetics_Score":
                text = "Score of the selected surface.";
                break;
            case "Genetics_ScoresPlot":
                text = "Plot of the high scores of the generations, or distribution of current generation score. Use button to switch.";
                break;
            // The preview and compare sections mirror each other. Compare plot objects use the
            // Compare_Plot_ prefix that ChangeMouseState matches, while the preview plot names
            // lack it.
            case "Preview_Timeline":
                text = "From here you can playback the whole sequence. Choose a frame from the slider.";
                break;
            case "Preview_Vectors":
                text = "Determine what the vectors will depict, and their color.";
                break;
            case "Preview_ToggleVectors":
                text = "Toggle Vectors.";
                break;
            case "Preview_NeuronTrans":
                text = "Define what the neuron's(cubes) transparency mean.";
                break;
            case "Preview_NeuronColor":
                text = "Define what the neuron's(cubes) color mean.";
                break;
            case "Preview_ToggleNeurons":
                text = "Toggle Neurons.";
                break;
            case "Preview_StepBackwardButton":
                text = "Move the time line one frame back.";
                break;
            case "Preview_StepForwardButton":
                text = "Move the time line one frame to forward.";
                break;
            case "Preview_PlayButton":
                text = "Play the whole sequence as a movie.";
                break;
            case "Preview_SpeedButton":
                text = "Change the speed of Playback.";
                break;
            case "Preview_LoopButton":
                text = "Loop throught he sequence.";
                break;
            case "Preview_PlotNeuronCountButton":
                text = "Toggle the 'Neurons Count' Plot.";
                break;
            case "Preview_PlotConsumptionButton":
                text = "Toggle the 'Consumption' Plot.";
                break;
            case "Preview_PlotEEnergyButton":
                text = "Toggle the 'Electric Energy' Plot.";
                break;
            case "Preview_ProtMEnergyButton":
                text = "Toggle the 'Magnetic Energy' Plot.";
                break;
            case "Preview_NeuronCountPlot":
                text = "The 'Neurons Count' Plot.";
                break;
            case "Preview_ConsumptionPlot":
                text = "The 'Consumption' Plot.";
                break;
            case "Preview_EEnergyPlot":
                text = "The 'Electric Energy' Plot.";
                break;
            case "Preview_MEnergyPlot":
                text = "The 'Magnetic Energy' Plot.";
                break;
            case "Compare_Timeline":
                text = "From here you can playback the whole sequence. Choose a frame from the slider.";
                break;
            case "Compare_StepBackwardButton":
                text = "Move the time line one frame back.";
                break;
            case "Compare_StepForwardButton":
                text = "Move the time line one frame to forward.";
                break;
            case "Compare_PlayButton":
                text = "Play the whole sequence as a movie.";
                break;
            case "Compare_SpeedButton":
                text = "Change the speed of Playback.";
                break;
            case "Compare_LoopButton":
                text = "Loop throught he sequence.";
                break;
            case "Compare_PlotNeuronCountButton":
                text = "Toggle the 'Neurons Count' Plot.";
                break;
            case "Compare_PlotConsumptionButton":
                text = "Toggle the 'Consumption' Plot.";
                break;
            case "Compare_PlotEEnergyButton":
                text = "Toggle the 'Electric Energy' Plot.";
                break;
            case "Compare_ProtMEnergyButton":
                text = "Toggle the 'Magnetic Energy' Plot.";
                break;
            case "Compare_Plot_NeuronCount":
                text = "The 'Neurons Count' Plot.";
                break;
            case "Compare_Plot_Consumption":
                text = "The 'Consumption' Plot.";
                break;
            case "Compare_Plot_EEnergy":
                text = "The 'Electric Energy' Plot.";
                break;
            case "Compare_Plot_MEnergy":
                text = "The 'Magnetic Energy' Plot.";
                break;
            // Any name not listed above shows this fallback, which overwrites whatever tooltip was
            // showing before.
            default:
                text = "Hover object not defined...";
                break;
        }

        // GetComponent runs on every hover. If TextObject has no Text, this throws and the tooltip
        // stays as it was.
        TextObject.GetComponent<Text>().text = text;
    }

    /// <summary>
    /// Chooses the pointer state from the object name. The two image lists count as scrollers,
    /// names containing Compare_Plot_ count as plots, and anything else sets idle with no object.
    /// The second argument is true in every branch.
    /// </summary>
    private void ChangeMouseState(GameObject CurrObject)
    {
        // Exact matches on the two list names. Both lists take the same scroller state and pass
        // themselves as the object.
        if(CurrObject.name == "Input_FolderContents")
        {
            MouseOpsScript.SetState(MouseOperations.MouseState.HoveringScroller, true, CurrObject);
        }
        else if(CurrObject.name == "Input_SelectedImages")
        {
            MouseOpsScript.SetState(MouseOperations.MouseState.HoveringScroller, true, CurrObject);
        }
        else if(CurrObject.name.Contains("Compare_Plot_"))
        {
            MouseOpsScript.SetState(MouseOperations.MouseState.OverPlot, true, CurrObject);
        }
        else
        {
            // The idle state passes null as the object, since no particular UI element needs
            // special pointer handling.
            MouseOpsScript.SetState(MouseOperations.MouseState.idle, true, null);
        }
    }

    /// <summary>
    /// Called when the pointer leaves an object. It puts back the fixed title text and hands the
    /// mouse state back to MouseOperations.ResetState, pairing with ObjectHovered.
    /// </summary>
    public void ObjectUnhovered()
    {
        // Overwrites whatever tooltip was showing with the fixed title line, which is not one of
        // the hover sentences.
        TextObject.GetComponent<Text>().text = "QualiaSeeker V 1.0";
        MouseOpsScript.ResetState();
    }
}
