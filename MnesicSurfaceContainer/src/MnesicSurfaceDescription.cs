/*
 * Builds and holds the description of a 3D grid of neurons: one neuron record per cell plus three
 * byte matrices of X, Y and Z connectivity, all sized by the same granularity. The constructor
 * fills every cell with a default neuron. SetNeuralParams then pushes shared limits to each neuron
 * and clamps each neuron's current values into them. RandomizeCurrent mutates one neuron's values.
 * CloneMe gives a deep copy, and Equals and GetLongHashCode both walk the grid in X, Y, Z order.
 * They compare or fold the connectivity bytes together with each neuron's own equality or hash.
 */
using System;
using ManagedCuda.VectorTypes;

namespace MnesicSurfaceContainer
{
	[Serializable]
	public class MnesicSurfaceDescription : IEquatable<MnesicSurfaceDescription>
	{
		/// <summary>
		/// Indexed [x, y, z] with sizes equal to Granularity; each cell's neuron also stores that
		/// same position.
		/// </summary>
		public NeuronDescription[,,]	Neurons;
		/// <summary>
		/// Connectivity is kept as bytes scaled by 255 and is reached through the Set/Get methods
		/// below, which convert to and from floats.
		/// </summary>
		internal byte[,,]							XConnectivityMatrix;
		internal byte[,,]							YConnectivityMatrix;
		internal byte[,,]							ZConnectivityMatrix;

		/// <summary>
		/// Grid size on each axis; every loop in this class uses it as its bound.
		/// </summary>
		Vector3Short							Granularity;

		public MnesicSurfaceDescription(Vector3Short iGranularity)
		{
			Granularity	= iGranularity;
			// Each axis must fit in a short, and the loop counters are shorts to match the
			// Vector3Short positions handed to each neuron.
			Neurons = new NeuronDescription[Granularity.X, Granularity.Y, Granularity.Z];
			for (short CntI = 0; CntI < Granularity.X; CntI++) {
				for (short CntJ = 0; CntJ < Granularity.Y; CntJ++) {
					for (short CntK = 0; CntK < Granularity.Z; CntK++) {
						Vector3Short CurrPos = new Vector3Short(CntI, CntJ, CntK);
						Neurons[CntI, CntJ, CntK] = new NeuronDescription(CurrPos);
					}	
				}	
			}
			// New connectivity matrices start at zero, so every connection reads as 0.0 until it
			// is set.
			XConnectivityMatrix	= new byte[Granularity.X, Granularity.Y, Granularity.Z];
			YConnectivityMatrix	= new byte[Granularity.X, Granularity.Y, Granularity.Z];
			ZConnectivityMatrix	= new byte[Granularity.X, Granularity.Y, Granularity.Z];
		}

		public MnesicSurfaceDescription CloneMe(Random MyRandom)
		{
			// The constructor already fills the copy with default neurons and zeroed matrices; the
			// steps below overwrite them.
			MnesicSurfaceDescription NewInstance = new MnesicSurfaceDescription(Granularity);
			// Array.Copy works on multidimensional arrays as flat element runs, so Length copies
			// every cell of the same-shaped target.
			Array.Copy(XConnectivityMatrix, NewInstance.XConnectivityMatrix, XConnectivityMatrix.Length);
			Array.Copy(YConnectivityMatrix, NewInstance.YConnectivityMatrix, YConnectivityMatrix.Length);
			Array.Copy(ZConnectivityMatrix, NewInstance.ZConnectivityMatrix, ZConnectivityMatrix.Length);
			// The neuron array is replaced by a fresh one, and each cell gets its own clone, so
			// later edits to one instance's neurons never reach the other.
			NewInstance.Neurons = new NeuronDescription[Neurons.GetLength(0), Neurons.GetLength(1), Neurons.GetLength(2)];
			for (int CntI = 0; CntI < Granularity.X; CntI++) {
				for (int CntJ = 0; CntJ < Granularity.Y; CntJ++) {
					for (int CntK = 0; CntK < Granularity.Z; CntK++) {
						NewInstance.Neurons[CntI, CntJ, CntK] = Neurons[CntI, CntJ, CntK].CloneMe();
					}
				}			
			}
			return NewInstance;
		}

		public void SetNeuralParams(	byte								AngleDistributionBins,
										ActivationFunctions	ActivationFunction,
										byte								MaxActivationEndurance,
										byte								MinRefractoryPeriod,
										byte								MaxRefractoryPeriod,
										float								ActivationThreshold,
										float								CurrentDensityMagnitude
		)
		{
			for (int CntI = 0; CntI < Granularity.X; CntI++) {
				for (int CntJ = 0; CntJ < Granularity.Y; CntJ++) {
					for (int CntK = 0; CntK < Granularity.Z; CntK++) {
						Neurons[CntI, CntJ, CntK].AngleDistributionBins	= AngleDistributionBins;
						Neurons[CntI, CntJ, CntK].ActivationFunction			= ActivationFunction;
						Neurons[CntI, CntJ, CntK].MaxActivationEndurance	= MaxActivationEndurance;
						// Each neuron's current endurance is clamped down to the new maximum so it
						// never exceeds its limit.
						if (Neurons[CntI, CntJ, CntK].ActivationEndurance > MaxActivationEndurance) {
							Neurons[CntI, CntJ, CntK].ActivationEndurance = MaxActivationEndurance;
						}
						Neurons[CntI, CntJ, CntK].MinRefractoryPeriod			= MinRefractoryPeriod;
						Neurons[CntI, CntJ, CntK].MaxRefractoryPeriod			= MaxRefractoryPeriod;				
						// The refractory period is clamped into [Min, Max]. For example, a default
						// neuron has period 1; with Min 3 it is raised to 3.
						if (Neurons[CntI, CntJ, CntK].RefractoryPeriod < MinRefractoryPeriod) {
							Neurons[CntI, CntJ, CntK].RefractoryPeriod = MinRefractoryPeriod;
						} else if (Neurons[CntI, CntJ, CntK].RefractoryPeriod > MaxRefractoryPeriod) {
							Neurons[CntI, CntJ, CntK].RefractoryPeriod = MaxRefractoryPeriod;
						}
					}	
				}	
			}
		}
		/// <summary>
		/// The value is scaled by 255 and truncated, so 1.0 stores 255 and 0.5 stores 127, which
		/// reads back as 127/255, about 0.498.
		/// </summary>
		public void SetXConnectivityMatrix(int X, int Y, int Z, float Value) { XConnectivityMatrix[X, Y, Z] = (byte)(Value * 255); }
		public void SetYConnectivityMatrix(int X, int Y, int Z, float Value) { YConnectivityMatrix[X, Y, Z] = (byte)(Value * 255); }
		public void SetZConnectivityMatrix(int X, int Y, int Z, float Value) { ZConnectivityMatrix[X, Y, Z] = (byte)(Value * 255); }
		public float GetXConnectivityMatrix(int X, int Y, int Z) { return XConnectivityMatrix[X, Y, Z] / 255F; }
		public float GetYConnectivityMatrix(int X, int Y, int Z) { return YConnectivityMatrix[X, Y, Z] / 255F; }
		public float GetZConnectivityMatrix(int X, int Y, int Z) { return ZConnectivityMatrix[X, Y, Z] / 255F; }	
	  	/// <summary>
	  	/// Folds every cell's connectivity bytes and neuron hash into one 64-bit value.
	  	/// </summary>
	  	public long GetLongHashCode()
	  	{
			long ReturnValue = 0;
			for (int CntI = 0; CntI < Granularity.X; CntI++) {
				for (int CntJ = 0; CntJ < Granularity.Y; CntJ++) {
					for (int CntK = 0; CntK < Granularity.Z; CntK++) {
						// Because + binds tighter than ^, each step computes (previous*33 + X
						// byte) and then XORs in 11 times the Y byte, the Z byte and the neuron
						// hash. The result depends on visiting order.
						ReturnValue = ReturnValue*33 + XConnectivityMatrix[CntI, CntJ, CntK] ^
												YConnectivityMatrix[CntI, CntJ, CntK]*11  ^
												ZConnectivityMatrix[CntI, CntJ, CntK] ^
													
												Neurons[CntI, CntJ, CntK].GetLongHashCode();
					}	
				}	
			}
			return ReturnValue;	
		}
	
		public bool Equals(MnesicSurfaceDescription Other)
		{
			// The walk uses this instance's granularity and stops at the first cell whose
			// connectivity bytes or neuron differ.
			for (int CntI = 0; CntI < Granularity.X; CntI++) {
				for (int CntJ = 0; CntJ < Granularity.Y; CntJ++) {
					for (int CntK = 0; CntK < Granularity.Z; CntK++) {
						if (XConnectivityMatrix[CntI, CntJ, CntK] != Other.XConnectivityMatrix[CntI, CntJ, CntK] ||
							YConnectivityMatrix[CntI, CntJ, CntK] != Other.YConnectivityMatrix[CntI, CntJ, CntK] ||
							ZConnectivityMatrix[CntI, CntJ, CntK] != Other.ZConnectivityMatrix[CntI, CntJ, CntK] ||
							!Neurons[CntI, CntJ, CntK].Equals(Other.Neurons[CntI, CntJ, CntK])) {
							return false;	
						}
					}	
				}	
			}
			return true;
		}
		
		[Serializable]
		public class NeuronDescription : IEquatable<NeuronDescription>
		{
			/// <summary>
			/// Number of angle bins that RandomizeCurrent draws direction indices from. It is also
			/// passed to each new Vector2D.
			/// </summary>
			public byte											AngleDistributionBins;
			public ActivationFunctions			ActivationFunction;

			public byte											MaxActivationEndurance;
			public byte											ActivationEndurance;

			public byte											MinRefractoryPeriod;
			public byte											MaxRefractoryPeriod;
			public byte											RefractoryPeriod;
			
			/// <summary>
			/// Threshold and density magnitude are bytes, and the float accessors below map them to
			/// 0..1 by dividing by 255.
			/// </summary>
			public byte											ActivationThreshold;

			public byte											CurrentDensityMagnitude;	
			public Vector2D									CurrDensityDirection;	
			public Vector3Short							Position;

			public NeuronDescription(Vector3Short iPosition)
			{
				// Defaults: endurance 3 of 3, refractory period 1 inside a 3..10 range, and
				// threshold and magnitude at their byte maximum of 255.
				AngleDistributionBins		= 4;
				ActivationFunction			= ActivationFunctions.Impulse;
				
				Position								= iPosition;
				
				MaxActivationEndurance	= 3;
				ActivationEndurance			= 3;
				
				MinRefractoryPeriod			= 3;
				MaxRefractoryPeriod			= 10;
				RefractoryPeriod				= 1;				

				ActivationThreshold			= 255;

				CurrentDensityMagnitude	= 255;
				CurrDensityDirection		= new Vector2D(0, 0, AngleDistributionBins);
			}
			
			public NeuronDescription CloneMe()
			{
				// Position is passed through the constructor, and each other field is copied so
				// the clone matches this neuron.
				NeuronDescription NewInstance = new NeuronDescription(Position);
				NewInstance.MaxActivationEndurance 	= MaxActivationEndurance;
				NewInstance.ActivationEndurance			= ActivationEndurance;
				NewInstance.MinRefractoryPeriod			= MinRefractoryPeriod;
				NewInstance.MaxRefractoryPeriod			= MaxRefractoryPeriod;
				NewInstance.RefractoryPeriod				= RefractoryPeriod;
				NewInstance.ActivationFunction			= ActivationFunction;
				NewInstance.ActivationThreshold			= ActivationThreshold;
				NewInstance.CurrDensityDirection		= CurrDensityDirection;
				NewInstance.CurrentDensityMagnitude	= CurrentDensityMagnitude;
				NewInstance.AngleDistributionBins		= AngleDistributionBins;
				return NewInstance;
			}
		  	public long GetLongHashCode()
			{
				// Each of six values is weighted by its own constant and the results are XORed
				// together. Position, the limits and the activation function do not enter the
				// hash.
				return 	33L*ActivationEndurance  ^ 	
										11L*RefractoryPeriod 		^
										47L*ActivationThreshold	^
										67L*CurrentDensityMagnitude 		^
										37L*CurrDensityDirection.Phi ^
										19L*CurrDensityDirection.Theta;	
			}
			public float GetActivationThreshold() { return ActivationThreshold / 255F; }
			public float GetCurrentDensityMagnitude() { return CurrentDensityMagnitude / 255F; }
			/// <summary>
			/// Math.Floor and the byte cast truncate, so 0.5 stores 127 and reads back as about
			/// 0.498.
			/// </summary>
			public void SetActivationThreshold(float iActivationThreshold) { ActivationThreshold = (byte)Math.Floor(iActivationThreshold*255); }
			public void SetCurrentDensityMagnitude(float iCurrentDensityMagnitude) { CurrentDensityMagnitude = (byte)Math.Floor(iCurrentDensityMagnitude*255); }
			public void RandomizeCurrent(float Strength, Random MyRandom, int AllSteps)
			{
				// Random.Next(n) returns 0..n-1, so with 4 bins the angle index is drawn from
				// 0..3, and the direction is set from that bin in degrees.
				if (Strength > MyRandom.NextDouble()) { CurrDensityDirection	= new Vector2D((short)MyRandom.Next(AngleDistributionBins), CurrDensityDirection.Ord, AngleDistributionBins);		}
				// Each of the six mutations below fires on its own with probability Strength,
				// since NextDouble is in [0, 1). A Strength of 1 or more fires all of them and 0
				// or less fires none. This line redraws the second direction index and keeps the
				// first.
				if (Strength > MyRandom.NextDouble()) { CurrDensityDirection	= new Vector2D(CurrDensityDirection.Card, (short)MyRandom.Next(AngleDistributionBins), AngleDistributionBins);	}
				// Magnitude and threshold are redrawn uniformly over the full byte range 0..255.
				if (Strength > MyRandom.NextDouble()) { CurrentDensityMagnitude			= (byte)MyRandom.Next(256);	}
				if (Strength > MyRandom.NextDouble()) { ActivationThreshold					= (byte)MyRandom.Next(256);	}
				// For short runs of three steps or fewer, endurance is pinned at 3 and no random
				// number is drawn. The count of draws therefore depends on AllSteps, which shifts
				// the rest of the random sequence.
				if (AllSteps <= 3) {
					ActivationEndurance = 3;
				}	else if (Strength > MyRandom.NextDouble()) { ActivationEndurance = (byte)Math.Floor(MyRandom.Next(MaxActivationEndurance-3)+3.0);	}
				// Next(Max-Min)+Min yields Min..Max-1, which is 3..9 with the defaults.
				if (Strength > MyRandom.NextDouble()) { RefractoryPeriod					= (byte)Math.Floor((double)MyRandom.Next(MaxRefractoryPeriod - MinRefractoryPeriod) + MinRefractoryPeriod);			}
			}
			
			public string GetParams()
			{
				string CurrDesc = "";
				
				// A readable one-line summary of direction angles, magnitude, threshold and
				// endurance.
				CurrDesc += "Dir:"+"("+CurrDensityDirection.Phi + ", "+CurrDensityDirection.Theta+")" + " Mag: "+CurrentDensityMagnitude+" Thresh: "+ActivationThreshold+" Endur.: "+ActivationEndurance;
				return CurrDesc;
			}
			
			public bool Equals(NeuronDescription Other)
			{
				// Compares only these six values. Neurons at different positions or with different
				// limits or bin counts can still compare equal.
				if (ActivationEndurance  != Other.ActivationEndurance ||
				    RefractoryPeriod != Other.RefractoryPeriod ||
				    ActivationFunction != Other.ActivationFunction ||
				    CurrDensityDirection  != Other.CurrDensityDirection ||
				    CurrentDensityMagnitude != Other.CurrentDensityMagnitude ||
				    ActivationThreshold != Other.ActivationThreshold) {
					return false;
				}
				return true;
			}
		}
	}
}
