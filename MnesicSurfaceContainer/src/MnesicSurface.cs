/*
 * Evolves and scores a 3-D lattice of simulated neurons. Execute fills the lattice description by
 * genesis, mutation, crossover or cloning, and then, if the operation asks for CPU evaluation,
 * runs a step-by-step simulation. Each step computes neuron activations, the electric and magnetic
 * fields of the active neurons, field energies and consumption, all stored per step in the results
 * object. Per-run totals and a score follow from those per-step values. A static input object
 * shared by every surface supplies step counts, frame counts and bottom-layer stimulus, so it must
 * be set before sizing or evaluating any surface.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

#endregion

namespace MnesicSurfaceContainer
{
	/// <summary>
	/// Serializable, but the results, the evaluation time and the log stream are marked
	/// NonSerialized and the input is static, so only the description, the scores and the texts
	/// travel. Equality and HashName both rest on the description's hash.
	/// </summary>
	[Serializable]
	public class MnesicSurface : IEquatable < MnesicSurface >
	{
		#region Properties

		/// <summary>
		/// Holds the neurons and the X, Y and Z connectivity values. HashName and GetName both
		/// derive from its GetLongHashCode.
		/// </summary>
		public MnesicSurfaceDescription MyDescription ;
		/// <summary>
		/// Per-step arrays indexed by StateStep. Execute replaces this with the operation's own
		/// results object, so the evaluation writes into the caller's storage.
		/// </summary>
		[NonSerialized] public MnesicSurfaceResults MyResults ;
		/// <summary>
		/// Shared by all surfaces; SetGranularity changes it for every one of them, not only this
		/// one.
		/// </summary>
		[NonSerialized] public static MnesicSurfaceInput MyInput ;
		/// <summary>
		/// Lattice size; every X/Y/Z loop and the result dimensions are bounded by it.
		/// </summary>
		private Vector3Short Granularity ;
		/// <summary>
		/// Decimal string of the description hash. Every path shown that changes the description
		/// recomputes it, and Equals compares it.
		/// </summary>
		public string HashName ;
		public string Message = "-" ;
		public float Score ;
		/// <summary>
		/// Cleared at the start of Execute; on failure it gains the message, stack trace and
		/// throwing line. CloneMe puts only the exception message here.
		/// </summary>
		public string ErrorMessage = "" ;
		/// <summary>
		/// Set by CalculateScore; MinValue means the surface was never scored.
		/// </summary>
		[NonSerialized] public DateTime LastEvaluated = DateTime.MinValue ;
		public float TotalEnergy ;
		public float TotalConsumption ;
		public double AverageDistance ;
		public float TotalSourceCount ;
		[NonSerialized] private StreamWriter DebugLogStream ;
		/// <summary>
		/// True only while Execute runs; both the normal and the exception path set it back to
		/// false.
		/// </summary>
		public bool Running ;

		/// <summary>
		/// Text for DebugLogResults. Evaluate clears it only when the debug verbosity is nonzero;
		/// otherwise it keeps growing across runs.
		/// </summary>
		private string GlobalLogToAppend = "" ;
		/// <summary>
		/// Both start at -1 so the first SurfaceStateStep call moves them to step 0 and frame 0.
		/// </summary>
		private int StateStep = - 1 ;
		private int StateFrame = - 1 ;

		#endregion

		#region Base Methods

		/// <summary>
		/// Builds a fresh description of the given size and an empty results object. The results
		/// get their dimensions later, when SetNeuronDefaults or SetGranularity calls
		/// ResetDimentions.
		/// </summary>
		public MnesicSurface ( Vector3Short iGranularity )
		{
			Granularity = iGranularity ;

			MyDescription = new MnesicSurfaceDescription ( iGranularity ) ;
			MyResults = new MnesicSurfaceResults ( ) ;
			HashName = MyDescription.GetLongHashCode ( ).ToString ( ) ;
		}

		/// <summary>
		/// Copies the description (via its CloneMe with the given random source), the results if
		/// present, and the score figures. HashName is taken from this surface's own description,
		/// so the clone compares equal to its source under Equals. An exception does not escape:
		/// the clone is returned partly filled, with the message in ErrorMessage.
		/// </summary>
		public MnesicSurface CloneMe ( Random MyRandom )
		{
			var ResultS = new MnesicSurface ( Granularity ) ;
			try
			{
				ResultS.MyDescription = MyDescription.CloneMe ( MyRandom ) ;
				if ( MyResults != null )
				{
					ResultS.MyResults = MyResults.CloneMe ( ) ;
				}

				ResultS.Score = Score ;
				ResultS.TotalEnergy = TotalEnergy ;
				ResultS.TotalConsumption = TotalConsumption ;
				ResultS.AverageDistance = AverageDistance ;
				ResultS.TotalSourceCount = TotalSourceCount ;
				ResultS.LastEvaluated = LastEvaluated ;
				ResultS.HashName = MyDescription.GetLongHashCode ( ).ToString ( ) ;
			}
			catch ( Exception E )
			{
				ResultS.ErrorMessage = E.Message ;
			}

			return ResultS ;
		}

		/// <summary>
		/// Integer arguments are cast to byte, so they must fit in 0 to 255. Resizing the results
		/// calls MyInput, so the shared input must already be set.
		/// </summary>
		public void SetNeuronDefaults ( int iAngleDistributionBins ,
		                                ActivationFunctions iActivationFunction , int iMaxActivationEndurance , int iMinRefractoryPeriod , int iMaxRefractoryPeriod ,
		                                float iActivationThreshold , float iCurrentDensityMagnitude )
		{
			MyDescription.SetNeuralParams ( ( byte ) iAngleDistributionBins ,
			                                iActivationFunction , ( byte ) iMaxActivationEndurance , ( byte ) iMinRefractoryPeriod , ( byte ) iMaxRefractoryPeriod ,
			                                iActivationThreshold , iCurrentDensityMagnitude ) ;
			MyResults.ResetDimentions ( Granularity.X , Granularity.Y , Granularity.Z , MyInput.GetTotalSteps ( ) ) ;

			HashName = MyDescription.GetLongHashCode ( ).ToString ( ) ;
		}

		/// <summary>
		/// Replaces the description with a new one of the new size, which discards all existing
		/// neurons and connectivity. It then resizes the shared input and the results to match.
		/// </summary>
		public void SetGranularity ( Vector3Short NewGranularity )
		{
			Granularity = NewGranularity ;
			MyDescription = new MnesicSurfaceDescription ( NewGranularity ) ;
			MyInput.UpdateGranularity ( NewGranularity ) ;
			MyResults.ResetDimentions ( Granularity.X , Granularity.Y , Granularity.Z , MyInput.GetTotalSteps ( ) ) ;
			HashName = MyDescription.GetLongHashCode ( ).ToString ( ) ;
		}

		public Vector3Short GetGranularity ( )
		{
			return Granularity ;
		}

		/// <summary>
		/// Example: a 4×4×3 lattice with score 0.5 gives "48_0.5000_" followed by the hash in
		/// hexadecimal. HashName holds the same hash in decimal.
		/// </summary>
		public string GetName ( )
		{
			return Granularity.X*Granularity.Y*Granularity.Z + "_" + Score.ToString ( "0.0000" ) + "_" + MyDescription.GetLongHashCode ( ).ToString ( "X" ) ;
		}

		/// <summary>
		/// One line per neuron, with X changing fastest, then Y, then Z.
		/// </summary>
		public string GetParams ( )
		{
			var ResultS = "" ;
			for ( var CntZ = 0 ; CntZ < Granularity.Z ; CntZ++ )
			{
				for ( var CntY = 0 ; CntY < Granularity.Y ; CntY++ )
				{
					for ( var CntX = 0 ; CntX < Granularity.X ; CntX++ )
					{
						ResultS += "(" + CntX + ", " + CntY + ", " + CntZ + ") " + MyDescription.Neurons[CntX , CntY , CntZ].GetParams ( ) + "\n" ;
					}
				}
			}

			return ResultS ;
		}

		#endregion

		#region Evaluation Methods

		/// <summary>
		/// The operation cast must match the operation type, or the cast throws inside the try
		/// block. A pure Evaluate operation leaves the description untouched. When CPU_N_GPU is
		/// false, no simulation runs here and the score fields keep their old values. Failures are
		/// recorded in ErrorMessage and then rethrown.
		/// </summary>
		public void Execute ( OperationData MyOpData )
		{
			try
			{
				Running = true ;
				ErrorMessage = "" ;
				MyResults = MyOpData.MyResults ;
				switch ( MyOpData.MyOperationType )
				{
					case OperationTypes.Genesis :
						Genesis ( ( OperationGenesisData ) MyOpData ) ;
						break ;
					case OperationTypes.Mutate :
						Mutate ( ( OperationMutateData ) MyOpData ) ;
						break ;
					case OperationTypes.CrossOver :
						Crossover ( ( OperationCrossOverData ) MyOpData ) ;
						break ;
					case OperationTypes.Clone :
						CloneOp ( ( OperationCloneData ) MyOpData ) ;
						break ;
					case OperationTypes.Evaluate :
						break ;
					default :
						throw new Exception ( "Wrong OperationTypes" ) ;
				}

				if ( MyOpData.CPU_N_GPU )
				{
					Evaluate ( MyOpData ) ;
				}

				HashName = MyDescription.GetLongHashCode ( ).ToString ( ) ;

				Running = false ;
			}
			catch ( Exception E )
			{
				Running = false ;
				ErrorMessage = ErrorMessage + "\n\nMessage: " + E.Message + "\n Trace: " + GetTrace ( E ) + "\nLine : " + GetLine ( E ) ;
				throw ;
			}
		}

		/// <summary>
		/// The order inside the loop matters. Activations fill NeuronsSources and NeuronActivation
		/// for the step; the fields read those sources; the energies read the fields; consumption
		/// reads the activations. CalculateScore comes last because it reads all four totals.
		/// </summary>
		private void Evaluate ( OperationData MyOpData )
		{
			ResetSurfaceState ( ) ;
			if ( MyOpData.DebugLogVerbosity != 0 )
			{
				GlobalLogToAppend = "" ;
			}

			while ( SurfaceStateStep ( ) )
			{
				CalcNeuronActivations ( ) ;
				CalcEMCamps ( ) ;
				CalcPotentialEMEnergies ( ) ;
				CalcConsumption ( ) ;
			}

			CalculateTotalEnergy ( ) ;
			CalculateTotalConsumption ( ) ;
			CalculateAvDistance ( ) ;
			CalculateTotalSourcesCount ( ) ;
			CalculateScore ( MyOpData ) ;
		}

		/// <summary>
		/// Every neuron is cloned from Parent and its current is randomized with Strength. Each
		/// connectivity value is replaced by a uniform value in [0,1) when Strength exceeds a fresh
		/// draw, and is otherwise copied from Parent. Strength 0 copies every value; 1 or more
		/// replaces every value; 0.2 replaces about one in five.
		/// </summary>
		private void Mutate ( OperationMutateData MutateData )
		{
			for ( var CntX = 0 ; CntX < Granularity.X ; CntX++ )
			{
				for ( var CntY = 0 ; CntY < Granularity.Y ; CntY++ )
				{
					for ( var CntZ = 0 ; CntZ < Granularity.Z ; CntZ++ )
					{
						MyDescription.Neurons[CntX , CntY , CntZ] = MutateData.Parent.MyDescription.Neurons[CntX , CntY , CntZ].CloneMe ( ) ;
						MyDescription.Neurons[CntX , CntY , CntZ].RandomizeCurrent ( MutateData.Strength , MutateData.MyRandom , MyInput.GetTotalSteps ( ) ) ;
						if ( MutateData.Strength > MutateData.MyRandom.NextDouble ( ) )
						{
							MyDescription.SetXConnectivityMatrix ( CntX , CntY , CntZ , ( float ) MutateData.MyRandom.NextDouble ( ) ) ;
						}
						else
						{
							MyDescription.SetXConnectivityMatrix ( CntX , CntY , CntZ , MutateData.Parent.MyDescription.GetXConnectivityMatrix ( CntX , CntY , CntZ ) ) ;
						}

						if ( MutateData.Strength > MutateData.MyRandom.NextDouble ( ) )
						{
							MyDescription.SetYConnectivityMatrix ( CntX , CntY , CntZ , ( float ) MutateData.MyRandom.NextDouble ( ) ) ;
						}
						else
						{
							MyDescription.SetYConnectivityMatrix ( CntX , CntY , CntZ , MutateData.Parent.MyDescription.GetYConnectivityMatrix ( CntX , CntY , CntZ ) ) ;
						}

						if ( MutateData.Strength > MutateData.MyRandom.NextDouble ( ) )
						{
							MyDescription.SetZConnectivityMatrix ( CntX , CntY , CntZ , ( float ) MutateData.MyRandom.NextDouble ( ) ) ;
						}
						else
						{
							MyDescription.SetZConnectivityMatrix ( CntX , CntY , CntZ , MutateData.Parent.MyDescription.GetZConnectivityMatrix ( CntX , CntY , CntZ ) ) ;
						}
					}
				}
			}
		}

		/// <summary>
		/// Randomizes the existing neurons in place at full strength and fills all three
		/// connectivity values uniformly from [0,1). The description must already hold neurons.
		/// </summary>
		private void Genesis ( OperationGenesisData GenesisData )
		{
			for ( var CntX = 0 ; CntX < Granularity.X ; CntX++ )
			{
				for ( var CntY = 0 ; CntY < Granularity.Y ; CntY++ )
				{
					for ( var CntZ = 0 ; CntZ < Granularity.Z ; CntZ++ )
					{
						MyDescription.Neurons[CntX , CntY , CntZ].RandomizeCurrent ( 1 , GenesisData.MyRandom , MyInput.GetTotalSteps ( ) ) ;
						MyDescription.SetXConnectivityMatrix ( CntX , CntY , CntZ , ( float ) GenesisData.MyRandom.NextDouble ( ) ) ;
						MyDescription.SetYConnectivityMatrix ( CntX , CntY , CntZ , ( float ) GenesisData.MyRandom.NextDouble ( ) ) ;
						MyDescription.SetZConnectivityMatrix ( CntX , CntY , CntZ , ( float ) GenesisData.MyRandom.NextDouble ( ) ) ;
					}
				}
			}
		}

		/// <summary>
		/// Each cut lies in 0 to size−2; a size of 1 gives cut 0, and a size of 0 makes Next throw.
		/// A cell comes from Parent1 when an odd number of its coordinates lie below their cut,
		/// which splits the lattice into eight alternating blocks. Example: with cuts (2,1,3), cell
		/// (0,0,0) has three coordinates below and comes from Parent1; cell (3,0,0) has two and
		/// comes from Parent2.
		/// </summary>
		private void Crossover ( OperationCrossOverData CrossOverData )
		{
			var P1CapEdgeX = CrossOverData.MyRandom.Next ( Granularity.X - 1 ) ;
			var P1CapEdgeY = CrossOverData.MyRandom.Next ( Granularity.Y - 1 ) ;
			var P1CapEdgeZ = CrossOverData.MyRandom.Next ( Granularity.Z - 1 ) ;

			for ( var CntX = 0 ; CntX < Granularity.X ; CntX++ )
			{
				for ( var CntY = 0 ; CntY < Granularity.Y ; CntY++ )
				{
					for ( var CntZ = 0 ; CntZ < Granularity.Z ; CntZ++ )
					{
						bool PickFromP1 = CntX < P1CapEdgeX && CntY < P1CapEdgeY && CntZ < P1CapEdgeZ || CntX < P1CapEdgeX && ! ( CntY < P1CapEdgeY ) && ! ( CntZ < P1CapEdgeZ ) ||
						                  ! ( CntX < P1CapEdgeX ) && ! ( CntY < P1CapEdgeY ) && CntZ < P1CapEdgeZ || ! ( CntX < P1CapEdgeX ) && CntY < P1CapEdgeY && ! ( CntZ < P1CapEdgeZ ) ;

						if ( PickFromP1 )
						{
							MyDescription.Neurons[CntX , CntY , CntZ] = CrossOverData.Parent1.MyDescription.Neurons[CntX , CntY , CntZ].CloneMe ( ) ;
							MyDescription.SetXConnectivityMatrix ( CntX , CntY , CntZ , CrossOverData.Parent1.MyDescription.GetXConnectivityMatrix ( CntX , CntY , CntZ ) ) ;
							MyDescription.SetYConnectivityMatrix ( CntX , CntY , CntZ , CrossOverData.Parent1.MyDescription.GetYConnectivityMatrix ( CntX , CntY , CntZ ) ) ;
							MyDescription.SetZConnectivityMatrix ( CntX , CntY , CntZ , CrossOverData.Parent1.MyDescription.GetZConnectivityMatrix ( CntX , CntY , CntZ ) ) ;
						}
						else
						{
							MyDescription.Neurons[CntX , CntY , CntZ] = CrossOverData.Parent2.MyDescription.Neurons[CntX , CntY , CntZ].CloneMe ( ) ;
							MyDescription.SetXConnectivityMatrix ( CntX , CntY , CntZ , CrossOverData.Parent2.MyDescription.GetXConnectivityMatrix ( CntX , CntY , CntZ ) ) ;
							MyDescription.SetYConnectivityMatrix ( CntX , CntY , CntZ , CrossOverData.Parent2.MyDescription.GetYConnectivityMatrix ( CntX , CntY , CntZ ) ) ;
							MyDescription.SetZConnectivityMatrix ( CntX , CntY , CntZ , CrossOverData.Parent2.MyDescription.GetZConnectivityMatrix ( CntX , CntY , CntZ ) ) ;
						}
					}
				}
			}
		}

		/// <summary>
		/// Only the description is replaced; score and results are not copied from the parent.
		/// </summary>
		private void CloneOp ( OperationCloneData CloneData )
		{
			MyDescription = CloneData.Parent.MyDescription.CloneMe ( CloneData.MyRandom ) ;
		}

		#region Evaluation Methods

		private void ResetSurfaceState ( )
		{
			StateStep = - 1 ;
			StateFrame = - 1 ;
		}

		/// <summary>
		/// The frame advances every GetStepsPerFrame steps, and the loop ends once the frame
		/// reaches GetFramesCount. Example: 2 steps per frame and 3 frames run steps 0 to 5; step 6
		/// raises the frame to 3 and returns false. Zero steps per frame makes the modulo throw.
		/// </summary>
		private bool SurfaceStateStep ( )
		{
			StateStep ++ ;
			if ( StateStep % MyInput.GetStepsPerFrame ( ) == 0 )
			{
				StateFrame ++ ;
			}

			if ( StateFrame >= MyInput.GetFramesCount ( ) )
			{
				return false ;
			}

			return true ;
		}

		/// <summary>
		/// Each activation reads only the previous step and the input, so the visiting order inside
		/// a step does not change the result. CalcActivationPotential also stores the activation
		/// value.
		/// </summary>
		private void CalcNeuronActivations ( )
		{
			MyResults.NeuronsSources[StateStep].Clear ( ) ;
			for ( var CntX = 0 ; CntX < Granularity.X ; CntX++ )
			{
				for ( var CntY = 0 ; CntY < Granularity.Y ; CntY++ )
				{
					for ( var CntZ = 0 ; CntZ < Granularity.Z ; CntZ++ )
					{
						if ( CalcActivationPotential ( CntX , CntY , CntZ ) > 0 )
						{
							MyResults.NeuronsSources[StateStep].Add ( new [ ] {CntX , CntY , CntZ} ) ;
						}
					}
				}
			}
		}

		/// <summary>
		/// Consumption for a step is the sum of all activations in the lattice at that step.
		/// </summary>
		private void CalcConsumption ( )
		{
			float Consumption = 0 ;
			for ( var CntX = 0 ; CntX < Granularity.X ; CntX++ )
			{
				for ( var CntY = 0 ; CntY < Granularity.Y ; CntY++ )
				{
					for ( var CntZ = 0 ; CntZ < Granularity.Z ; CntZ++ )
					{
						Consumption = Consumption + MyResults.NeuronActivation[StateStep][CntX , CntY , CntZ] ;
					}
				}
			}

			MyResults.ConsumedEnergy[StateStep] = Consumption ;
		}

		/// <summary>
		/// The energy at each cell is the squared magnitude of its field. The step totals are the
		/// sums of those squares over the lattice.
		/// </summary>
		private void CalcPotentialEMEnergies ( )
		{
			float TotalEElectric = 0 ;
			float TotalEMagnetic = 0 ;
			for ( var CntX = 0 ; CntX < Granularity.X ; CntX++ )
			{
				for ( var CntY = 0 ; CntY < Granularity.Y ; CntY++ )
				{
					for ( var CntZ = 0 ; CntZ < Granularity.Z ; CntZ++ )
					{
						MyResults.ElectricEnergyDistribution[StateStep][CntX , CntY , CntZ] = ( float ) Math.Pow ( MyResults.ElectricCampDistribution[StateStep][CntX , CntY , CntZ].Mag ( ) , 2 ) ;
						MyResults.MagneticEnergyDistribution[StateStep][CntX , CntY , CntZ] = ( float ) Math.Pow ( MyResults.MagneticCampDistribution[StateStep][CntX , CntY , CntZ].Mag ( ) , 2 ) ;
						TotalEElectric += ( float ) Math.Pow ( MyResults.ElectricCampDistribution[StateStep][CntX , CntY , CntZ].Mag ( ) , 2 ) ;
						TotalEMagnetic += ( float ) Math.Pow ( MyResults.MagneticCampDistribution[StateStep][CntX , CntY , CntZ].Mag ( ) , 2 ) ;
					}
				}
			}

			MyResults.TotalElectricEnergy[StateStep] = TotalEElectric ;
			MyResults.TotalMagneticEnergy[StateStep] = TotalEMagnetic ;
		}

		/// <summary>
		/// Each cell gets the summed fields of all sources active at this step, including sources
		/// far away, so the cost grows with cells times sources.
		/// </summary>
		private void CalcEMCamps ( )
		{
			for ( var CntX = 0 ; CntX < Granularity.X ; CntX++ )
			{
				for ( var CntY = 0 ; CntY < Granularity.Y ; CntY++ )
				{
					for ( var CntZ = 0 ; CntZ < Granularity.Z ; CntZ++ )
					{
						var EMCamps = CampsFromListOfsSources ( MyResults.NeuronsSources[StateStep] , CntX , CntY , CntZ ) ;
						MyResults.ElectricCampDistribution[StateStep][CntX , CntY , CntZ] = EMCamps[0] ;
						MyResults.MagneticCampDistribution[StateStep][CntX , CntY , CntZ] = EMCamps[1] ;
					}
				}
			}
		}

		/// <summary>
		/// Bit flags in MyScoreFunction pick the terms, and ScoreParams[0..3] hold per-step targets
		/// for energy, consumption, distance and source count; 0 means no target. A term with a
		/// target goes into the denominator as the absolute gap from the per-step average, floored
		/// at 1, 1, 0.3 and 3 in that order, so a closer match scores higher up to the floor.
		/// Without a target, energy and distance multiply the numerator, while source count and
		/// consumption divide. Example: energy alone, target 50, total 2000 over 20 steps: average
		/// 100, gap 50, score 0.02.
		/// </summary>
		private void CalculateScore ( OperationData MyOpData )
		{
			var ManageTotalEnergy = ( MyOpData.MyScoreFunction & ( byte ) OperationOptions.ScoreFunctionTerms.TotalEnergy ) != 0 ;
			var ManageConsumption = ( MyOpData.MyScoreFunction & ( byte ) OperationOptions.ScoreFunctionTerms.TotalConsumption ) != 0 ;
			var ManageDistance = ( MyOpData.MyScoreFunction & ( byte ) OperationOptions.ScoreFunctionTerms.AverageDistance ) != 0 ;
			var ManageDifferentSources = ( MyOpData.MyScoreFunction & ( byte ) OperationOptions.ScoreFunctionTerms.TotalSourceCount ) != 0 ;

			float TermTotalEnergy = 1 ;
			float TermConsumption = 1 ;
			float TermDistance = 1 ;
			float TermDifferentSources = 1 ;

			LastEvaluated = DateTime.Now ;

			if ( ManageTotalEnergy && MyOpData.ScoreParams[0] != 0 )
			{
				TermTotalEnergy = Math.Abs ( TotalEnergy/MyInput.GetTotalSteps ( ) - MyOpData.ScoreParams[0] ) ;
				if ( TermTotalEnergy < 1 )
				{
					TermTotalEnergy = 1 ;
				}
			}

			if ( ManageConsumption && MyOpData.ScoreParams[1] != 0 )
			{
				TermConsumption = Math.Abs ( TotalConsumption/MyInput.GetTotalSteps ( ) - MyOpData.ScoreParams[1] ) ;
				if ( TermConsumption < 1 )
				{
					TermConsumption = 1 ;
				}
			}

			// A NaN distance means no step had two sources to compare. LastEvaluated has already
			// been set by this point.
			if ( ManageDistance )
			{
				if ( double.IsNaN ( AverageDistance ) )
				{
					Score = 0 ;
					return ;
				}

				if ( MyOpData.ScoreParams[2] != 0 )
				{
					TermDistance = ( float ) Math.Abs ( AverageDistance - MyOpData.ScoreParams[2] ) ;
					if ( TermDistance < 0.3 )
					{
						TermDistance = 0.3f ;
					}
				}
			}

			if ( ManageDifferentSources )
			{
				// A surface with no sources scores 0, as with an undefined distance, rather than
				// dividing by a zero source count.
				if ( MyOpData.ScoreParams[3] == 0 && TotalSourceCount == 0 )
				{
					Score = 0 ;
					return ;
				}

				if ( MyOpData.ScoreParams[3] != 0 )
				{
					TermDifferentSources = Math.Abs ( TotalSourceCount/MyInput.GetTotalSteps ( ) - MyOpData.ScoreParams[3] ) ;
					if ( TermDifferentSources < 3 )
					{
						TermDifferentSources = 3 ;
					}
				}
			}

			float Nominator = ( ManageTotalEnergy && MyOpData.ScoreParams[0] == 0 ? TotalEnergy/MyInput.GetTotalSteps ( ) : 1 ) *
			                  ( ManageDistance && MyOpData.ScoreParams[2] == 0 ? ( float ) AverageDistance : 1 ) ;
			float Denominator = ( ManageTotalEnergy && MyOpData.ScoreParams[0] != 0 ? TermTotalEnergy : 1 ) *
			                    ( ManageDistance && MyOpData.ScoreParams[2] != 0 ? TermDistance : 1 ) *
			                    ( ManageDifferentSources ? MyOpData.ScoreParams[3] == 0 ? TotalSourceCount/MyInput.GetTotalSteps ( ) : TermDifferentSources : 1 ) *
			                    ( ManageConsumption ? MyOpData.ScoreParams[1] == 0 ? TotalConsumption/MyInput.GetTotalSteps ( ) : TermConsumption : 1 ) ;
			Score = Nominator/Denominator ;
		}

		/// <summary>
		/// A zero total becomes 1, so the per-step consumption divisor in CalculateScore never
		/// makes the score infinite.
		/// </summary>
		private void CalculateTotalConsumption ( )
		{
			TotalConsumption = 0 ;
			for ( var CntX = 0 ; CntX < MyResults.ConsumedEnergy.Length ; CntX++ )
			{
				TotalConsumption = TotalConsumption + MyResults.ConsumedEnergy[CntX] ;
			}

			if ( TotalConsumption == 0 )
			{
				TotalConsumption = 1 ;
			}
		}

		/// <summary>
		/// Only the electric step totals are added; the magnetic totals stay per step and do not
		/// enter this figure.
		/// </summary>
		private void CalculateTotalEnergy ( )
		{
			TotalEnergy = 0 ;
			for ( var CntX = 0 ; CntX < MyResults.TotalElectricEnergy.Length ; CntX++ )
			{
				TotalEnergy = TotalEnergy + MyResults.TotalElectricEnergy[CntX] ;
			}
		}

		/// <summary>
		/// Averages the straight-line distance over every unordered pair of sources within the same
		/// step; sources from different steps are never paired. Example: sources (0,0,0), (3,4,0)
		/// and (0,0,1) give 5, 1 and √26≈5.10, so the average is about 3.70. If no step holds two
		/// sources, this is 0/0, which is NaN.
		/// </summary>
		private void CalculateAvDistance ( )
		{
			AverageDistance = 0 ;
			var CntComp = 0 ;
			for ( var Step = 0 ; Step < MyResults.NeuronsSources.Length ; Step++ )
			{
				for ( var CntSt1 = 0 ; CntSt1 < MyResults.NeuronsSources[Step].Count-1 ; CntSt1++ )
				{
					var Src1 = MyResults.NeuronsSources[Step][CntSt1] ;
					for ( var CntSt2 = CntSt1+1 ; CntSt2 < MyResults.NeuronsSources[Step].Count ; CntSt2++ )
					{
						var Src2 = MyResults.NeuronsSources[Step][CntSt2] ;
						AverageDistance = AverageDistance + Math.Sqrt ( Math.Pow ( Src1[0] - Src2[0] , 2 ) + Math.Pow ( Src1[1] - Src2[1] , 2 ) + Math.Pow ( Src1[2] - Src2[2] , 2 ) ) ;
						CntComp ++ ;
					}
				}
			}

			AverageDistance = AverageDistance/CntComp ;
		}

		/// <summary>
		/// Counts every activation over all steps, so a neuron active for three steps counts three
		/// times.
		/// </summary>
		private void CalculateTotalSourcesCount ( )
		{
			TotalSourceCount = 0 ;
			for ( var Step = 0 ; Step < MyResults.NeuronsSources.Length ; Step++ )
			{
				TotalSourceCount += MyResults.NeuronsSources[Step].Count ;
			}
		}

		#endregion

		/// <summary>
		/// A resting neuron gathers the previous step's activations of its six neighbours. The link
		/// between cells i−1 and i uses the coefficient stored at cell i. The bottom layer takes
		/// the input stimulus in place of a lower neighbour. The sum divided by 3 must exceed the
		/// neuron's threshold. The neuron must also have rested at least RefractoryPeriod steps, or
		/// never have fired.
		/// </summary>
		private float CalcActivationPotential ( int CntX , int CntY , int CntZ )
		{
			float ActivationOnStep = 0 ;
			var PrevActivation = StateStep == 0 ? 0 : MyResults.NeuronActivation[StateStep - 1][CntX , CntY , CntZ] ;
			var ThresholdPassed = false ;
			var Debug = PrevActivation + ", " ;

			if ( PrevActivation == 0 )
			{
				float VecX1 ;
				float VecX2 ;
				float VecY1 ;
				float VecY2 ;
				float VecZ1 ;
				float VecZ2 ;

				// At step 0 only the bottom layer receives input, tripled so that after the
				// division by 3 the raw input alone is compared with the threshold.
				if ( StateStep == 0 )
				{
					VecX1 = 0 ;
					VecX2 = 0 ;
					VecY1 = 0 ;
					VecY2 = 0 ;
					VecZ1 = CntZ == 0 ? MyInput.GetPointActivation ( CntX , CntY , StateStep )*3 : 0 ;
					VecZ2 = 0 ;
				}
				else
				{
					VecX1 = CntX == 0 ? 0 : MyDescription.GetXConnectivityMatrix ( CntX , CntY , CntZ )*MyResults.NeuronActivation[StateStep - 1][CntX - 1 , CntY , CntZ] ;
					VecX2 = CntX == Granularity.X - 1 ? 0 : MyDescription.GetXConnectivityMatrix ( CntX + 1 , CntY , CntZ )*MyResults.NeuronActivation[StateStep - 1][CntX + 1 , CntY , CntZ] ;
					VecY1 = CntY == 0 ? 0 : MyDescription.GetYConnectivityMatrix ( CntX , CntY , CntZ )*MyResults.NeuronActivation[StateStep - 1][CntX , CntY - 1 , CntZ] ;
					VecY2 = CntY == Granularity.Y - 1 ? 0 : MyDescription.GetYConnectivityMatrix ( CntX , CntY + 1 , CntZ )*MyResults.NeuronActivation[StateStep - 1][CntX , CntY + 1 , CntZ] ;
					VecZ1 = CntZ == 0 ? MyInput.GetPointActivation ( CntX , CntY , StateStep ) : MyDescription.GetZConnectivityMatrix ( CntX , CntY , CntZ )*MyResults.NeuronActivation[StateStep - 1][CntX , CntY , CntZ - 1] ;
					VecZ2 = CntZ == Granularity.Z - 1 ? 0 : MyDescription.GetZConnectivityMatrix ( CntX , CntY , CntZ + 1 )*MyResults.NeuronActivation[StateStep - 1][CntX , CntY , CntZ + 1] ;
				}

				Debug = Debug + VecX1 + ", " + VecX2 + ", " + VecY1 + ", " + VecY2 + ", " + VecZ1 + ", " + VecZ2 + ", " ;
				// Counts the run of zero activations just before this step. If the run reaches
				// step 0, the neuron never fired, and the refractory check passes through the
				// second clause.
				var IterationsBackFromActivation = 0 ;
				while ( StateStep - IterationsBackFromActivation - 1 >= 0 && MyResults.NeuronActivation[StateStep - IterationsBackFromActivation - 1][CntX , CntY , CntZ] == 0 )
				{
					IterationsBackFromActivation ++ ;
				}

				ThresholdPassed = ( ( VecX1 + VecX2 + VecY1 + VecY2 + VecZ1 + VecZ2 )/3 > MyDescription.Neurons[CntX , CntY , CntZ].GetActivationThreshold ( ) &&
				                    ( IterationsBackFromActivation >= MyDescription.Neurons[CntX , CntY , CntZ].RefractoryPeriod || StateStep - IterationsBackFromActivation - 1 < 0 ) ) ;
				Debug = Debug + "ThreshPassed " + ( ThresholdPassed ? "1" : "0" ) + ", " + MyDescription.Neurons[CntX , CntY , CntZ].GetActivationThreshold ( ) + ", " +
				        IterationsBackFromActivation + ", " + MyDescription.Neurons[CntX , CntY , CntZ].RefractoryPeriod + ", " ;
			}

			// A neuron that is firing keeps going until it has fired for ActivationEndurance
			// consecutive steps. The next step then gives 0, and after that it must cross the
			// threshold again.
			if ( PrevActivation > 0 || ThresholdPassed )
			{
				var MaxActivationEndurance = MyDescription.Neurons[CntX , CntY , CntZ].ActivationEndurance ;
				var IterationsOfActivation = 0 ;
				while ( StateStep - IterationsOfActivation - 1 >= 0 && MyResults.NeuronActivation[StateStep - IterationsOfActivation - 1][CntX , CntY , CntZ] != 0 )
				{
					IterationsOfActivation ++ ;
				}

				if ( IterationsOfActivation < MaxActivationEndurance )
				{
					switch ( MyDescription.Neurons[CntX , CntY , CntZ].ActivationFunction )
					{
						// Inside this guard the count is always below the endurance, so Impulse
						// gives 1 on each firing step.
						case ActivationFunctions.Impulse :
							if ( IterationsOfActivation > MaxActivationEndurance )
							{
								ActivationOnStep = 0 ;
							}
							else
							{
								ActivationOnStep = 1 ;
							}
							break ;
						case ActivationFunctions.Linear :
							// For even endurance the peak falls between two steps. Endurance 4
							// gives 0.001, 0.667, 0.667, 0.001; every firing step stays above 0,
							// so it counts as a source.
							if ( MaxActivationEndurance%2 == 0 )
							{
								float LinSelector = ( MaxActivationEndurance + 1f )/2 ;
								ActivationOnStep = - Math.Abs ( ( IterationsOfActivation + 1 - LinSelector )*2/( MaxActivationEndurance - 1 )*0.999f ) + 1 ;
							}
							else
							{
								// For odd endurance the peak falls on a single step. For endurance
								// 5, the selector is 3 and the steps give 0.001, 0.5005, 1,
								// 0.5005, 0.001. With endurance 1 the divisor is kept at 1, so
								// the single step gives 1.
								float LinSelector2 = ( float ) Math.Ceiling ( MaxActivationEndurance/2f ) ;
								ActivationOnStep = - Math.Abs ( ( IterationsOfActivation + 1 - LinSelector2 )*2/Math.Max ( MaxActivationEndurance - 1 , 1 )*0.999f ) + 1 ;
							}
							break ;
						case ActivationFunctions.Quadratic :
							// Same shape as Linear but with the distance from the peak squared.
							// Endurance 4 gives 0.001, 0.889, 0.889, 0.001.
							if ( MaxActivationEndurance%2 == 0 )
							{
								float LinSelector3 = ( MaxActivationEndurance + 1f )/2 ;
								ActivationOnStep = ( float ) - Math.Pow ( ( IterationsOfActivation + 1 - LinSelector3 )*2/( MaxActivationEndurance - 1 ) , 2 )*0.999f + 1 ;
							}
							else
							{
								float LinSelector4 = ( float ) Math.Ceiling ( MaxActivationEndurance/2f ) ;
								ActivationOnStep = ( float ) - Math.Pow ( ( IterationsOfActivation + 1 - LinSelector4 )*2/Math.Max ( MaxActivationEndurance - 1 , 1 ) , 2 )*0.999f + 1 ;
							}
							break ;
						default :
							ActivationOnStep = 0 ;
							break ;
					}
				}
			}

			Debug = Debug + ActivationOnStep ;
			MyResults.NeuronActivation[StateStep][CntX , CntY , CntZ] = ActivationOnStep ;
			return ActivationOnStep ;
		}

		/// <summary>
		/// Returns [electric, magnetic] at one cell, summed over the sources. Each source's
		/// strength is its current density magnitude times its activation at this step. The
		/// distance vector runs from the source to the cell, and a source at the cell itself is
		/// skipped. The electric term falls as 1/|r|³ and the magnetic one as 1/|r|², so moving
		/// from distance 1 to 2 scales them by 1/8 and 1/4.
		/// </summary>
		private Vector3Float[ ] CampsFromListOfsSources ( List < int[ ] > ListOfSources , int PosX , int PosY , int PosZ )
		{
			var EMCamps = new Vector3Float[2] ;
			Vector3Float ElectricCampR = new Vector3Float ( 0 , 0 , 0 ) ;
			Vector3Float MagneticCampR = new Vector3Float ( 0 , 0 , 0 ) ;
			Vector3Float ElectricCamp = new Vector3Float ( 0 , 0 , 0 ) ;
			Vector3Float MagneticCamp = new Vector3Float ( 0 , 0 , 0 ) ;
			Vector3Float CurrDensityVector = new Vector3Float ( 0 , 0 , 0 ) ;
			Vector3Float RVector = new Vector3Float ( 0 , 0 , 0 ) ;
			var DebugStr = "Camps : " + PosX + "," + PosY + "," + PosZ + " Count=" + ListOfSources.Count + " : \n" ;
			for ( var CntSrc = 0 ; CntSrc < ListOfSources.Count ; CntSrc++ )
			{
				var SrcCurrDens = MyDescription.Neurons[ListOfSources[CntSrc][0] , ListOfSources[CntSrc][1] , ListOfSources[CntSrc][2]].CurrDensityDirection ;
				CurrDensityVector = MyDescription.Neurons[ListOfSources[CntSrc][0] , ListOfSources[CntSrc][1] , ListOfSources[CntSrc][2]].CurrDensityDirection.ToVector3 ( ) ;
				var CurrDensityMag = MyDescription.Neurons[ListOfSources[CntSrc][0] , ListOfSources[CntSrc][1] , ListOfSources[CntSrc][2]].GetCurrentDensityMagnitude ( )*
				                     MyResults.NeuronActivation[StateStep][ListOfSources[CntSrc][0] , ListOfSources[CntSrc][1] , ListOfSources[CntSrc][2]] ;
				RVector = new Vector3Float ( PosX - ListOfSources[CntSrc][0] , PosY - ListOfSources[CntSrc][1] , PosZ - ListOfSources[CntSrc][2] ) ;
				var RVectorNorm = RVector.Normalized ( ) ;
				var RVectorMag = RVector.Mag ( ) ;

				if ( RVectorMag != 0 )
				{
					var ElectricCampCalc = CurrDensityVector.Mult ( CurrDensityMag ) ;
					// The electric term is (3(p·r̂)r̂ - p)/|r|³, with p the scaled current
					// direction.
					ElectricCampCalc = RVectorNorm.Mult ( 3*ElectricCampCalc.Dot ( RVectorNorm ) ) ;
					ElectricCampCalc = ElectricCampCalc.Subtract ( CurrDensityVector.Mult ( CurrDensityMag ) ) ;
					ElectricCamp = ElectricCampCalc.Mult ( ( float ) ( 1 / Math.Pow ( RVectorMag , 3 ) ) ) ;
					var MagneticCampCalc = CurrDensityVector.Cross ( RVectorNorm ) ;
					MagneticCamp = MagneticCampCalc.Mult ( - ( CurrDensityMag/( RVectorMag*RVectorMag ) ) ) ;
					ElectricCampR = ElectricCampR.Add ( ElectricCamp ) ;
					MagneticCampR = MagneticCampR.Add ( MagneticCamp ) ;
				}

				DebugStr = DebugStr + SrcCurrDens.Phi + " " + SrcCurrDens.Theta + " " + ( float ) Math.Sin ( SrcCurrDens.Phi ) + " " + ( float ) Math.Cos ( SrcCurrDens.Phi ) + " " + ( float ) Math.Sin ( SrcCurrDens.Theta ) + " " +
				           ( float ) Math.Cos ( SrcCurrDens.Theta ) + ", " + CurrDensityVector.X + " " + CurrDensityVector.Y + " " + CurrDensityVector.Z + ", " + CurrDensityMag + " " + RVector.X + " " + RVector.Y + " " + RVector.Z + ", " +
				           ElectricCamp.X + " " + ElectricCamp.Y + " " + ElectricCamp.Z + ", " + MagneticCamp.X + " " + MagneticCamp.Y + " " + MagneticCamp.Z + "\n" ;
			}

			EMCamps[0] = ElectricCampR ;
			EMCamps[1] = MagneticCampR ;
			return EMCamps ;
		}

		/// <summary>
		/// Compares HashName only, so two surfaces with equal description hashes are equal whatever
		/// their scores. A null argument throws a NullReferenceException.
		/// </summary>
		public bool Equals ( MnesicSurface Other )
		{
			return HashName.Equals ( Other.HashName ) ;
		}

		private string GetTrace ( Exception E )
		{
			return new StackTrace ( E , true ).ToString ( ) ;
		}

		/// <summary>
		/// Frame 0 is the frame where the exception was thrown. Without debug symbols the line
		/// number comes back as 0.
		/// </summary>
		private int GetLine ( Exception E )
		{
			return new StackTrace ( E , true ).GetFrame ( 0 ).GetFileLineNumber ( ) ;
		}

		/// <summary>
		/// Calls are compiled away unless DEBUG is defined where they are made. The log is appended
		/// to a file named after GetName in a DebugLogs folder beside the assembly's parent folder,
		/// which must already exist. Per step it writes Z slices, each with one row per Y holding
		/// the X values. Then it writes consumption, electric energy and magnetic energy per step,
		/// and finally the score figures.
		/// </summary>
		[Conditional ( "DEBUG" )]
		public void DebugLogResults ( )
		{
			var LogPath = Path.GetDirectoryName ( Assembly.GetExecutingAssembly ( ).Location ) + "/../DebugLogs/" + GetName ( ) + "CS.txt" ;
			DebugLogStream = File.AppendText ( LogPath ) ;
			for ( var Step = 0 ; Step < MyInput.GetTotalSteps ( ) ; Step++ )
			{
				GlobalLogToAppend = GlobalLogToAppend + "Activation Step " + Step + "\n" ;
				for ( var CntZ = 0 ; CntZ < Granularity.Z ; CntZ++ )
				{
					GlobalLogToAppend = GlobalLogToAppend + "Z = " + CntZ + "\n" ;
					for ( var CntY = 0 ; CntY < Granularity.Y ; CntY++ )
					{
						for ( var CntX = 0 ; CntX < Granularity.X ; CntX++ )
						{
							GlobalLogToAppend = GlobalLogToAppend + MyResults.NeuronActivation[Step][CntX , CntY , CntZ] + ", " ;
						}

						GlobalLogToAppend += "\n" ;
					}
				}
			}

			GlobalLogToAppend += "Consumption \n" ;
			for ( var Step = 0 ; Step < MyInput.GetTotalSteps ( ) ; Step++ )
			{
				GlobalLogToAppend = GlobalLogToAppend + MyResults.ConsumedEnergy[Step] + ", " ;
			}

			GlobalLogToAppend += "\n" ;
			GlobalLogToAppend += "Electric Energy \n" ;
			for ( var Step = 0 ; Step < MyInput.GetTotalSteps ( ) ; Step++ )
			{
				GlobalLogToAppend = GlobalLogToAppend + MyResults.TotalElectricEnergy[Step] + ", " ;
			}

			GlobalLogToAppend += "\n" ;
			GlobalLogToAppend += "Magnetic Energy \n" ;
			for ( var Step = 0 ; Step < MyInput.GetTotalSteps ( ) ; Step++ )
			{
				GlobalLogToAppend = GlobalLogToAppend + MyResults.TotalMagneticEnergy[Step] + ", " ;
			}

			GlobalLogToAppend += "\n" ;
			GlobalLogToAppend = GlobalLogToAppend + "CS - Net talking About : " + GetName ( ) + " \n" ;
			GlobalLogToAppend = GlobalLogToAppend + "FINAL SCORES: " + Score + ", " + TotalEnergy + ", " + TotalConsumption + ", " + AverageDistance + ", " + TotalSourceCount + "\n" ;
			DebugLogStream.WriteLine ( GlobalLogToAppend ) ;
			DebugLogStream.Close ( ) ;
			DebugLogStream.Dispose ( ) ;
		}

		#endregion

		#region Classes

		/// <summary>
		/// Sorts in descending order of score: for scores 0.2 and 0.5, the 0.5 surface comes first.
		/// </summary>
		public class ScoreIComparerClass : IComparer < MnesicSurface >
		{
			public int Compare ( MnesicSurface Left , MnesicSurface Right )
			{
				return Right.Score.CompareTo ( Left.Score ) ;
			}
		}

		#endregion
	}
}
