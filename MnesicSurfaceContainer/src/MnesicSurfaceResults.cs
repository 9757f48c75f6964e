/*
 * Stores the output of a run, step by step. For each step it keeps per-cell grids of neuron
 * activation, electric and magnetic energy, and field vectors, along with per-step energy totals
 * and a list of source cells. ResetDimentions must run first to allocate every array to the same X
 * by Y by Z shape for each step. CloneMe relies on that shared shape to build a deep copy.
 */
using System;
using System.Collections.Generic;
using ManagedCuda.VectorTypes;

namespace MnesicSurfaceContainer
{
	public class MnesicSurfaceResults
	{
		public	float[][,,]				NeuronActivation;
		public	List<Int32[]>[]			NeuronsSources;
		
		public	float[]					ConsumedEnergy;			
		public	float[] 				TotalElectricEnergy;
		public	float[]					TotalMagneticEnergy;

		public	float[][,,]				ElectricEnergyDistribution;
		public	float[][,,]				MagneticEnergyDistribution;

		public	Vector3Float[][,,]		ElectricCampDistribution;
		public	Vector3Float[][,,]		MagneticCampDistribution;
				
		/// <summary>
		/// Every call replaces all arrays with fresh zeroed ones, so earlier results are discarded
		/// rather than resized.
		/// </summary>
		public void ResetDimentions(Int16 X, Int16 Y, Int16 Z, int TotalSteps)
		{
			NeuronActivation			= new float[TotalSteps][,,];
			ConsumedEnergy				= new float[TotalSteps];
			TotalElectricEnergy			= new float[TotalSteps];
			TotalMagneticEnergy			= new float[TotalSteps];
			ElectricEnergyDistribution	= new float[TotalSteps][,,];
			MagneticEnergyDistribution	= new float[TotalSteps][,,];

			// One list per step, each starting empty. The entries are int triples, which CloneMe
			// copies element by element.
			NeuronsSources				= new List<Int32[]>[TotalSteps];
			ElectricCampDistribution	= new Vector3Float[TotalSteps][,,];
			MagneticCampDistribution	= new Vector3Float[TotalSteps][,,];
				
			for (var CntI = 0; CntI < TotalSteps; CntI++) {
				NeuronsSources[CntI]			= new List<Int32[]>();
				NeuronActivation[CntI]			= new float[X, Y, Z];
				ElectricEnergyDistribution[CntI]= new float[X, Y, Z];
				MagneticEnergyDistribution[CntI]= new float[X, Y, Z];
				ElectricCampDistribution[CntI]	= new Vector3Float[X, Y, Z];
				MagneticCampDistribution[CntI]	= new Vector3Float[X, Y, Z];
			}
		}
		
		public MnesicSurfaceResults CloneMe()
		{
			MnesicSurfaceResults NewInstance = new MnesicSurfaceResults();
			// Requires ResetDimentions to have run, since NeuronActivation is read here. With zero
			// steps, the copy is returned with every field left unallocated.
			var TotalSteps = NeuronActivation.Length;
			if (TotalSteps == 0) {
				return NewInstance;	
			}
			// The grid shape is read from step 0, relying on ResetDimentions having given every
			// step the same shape.
			Int16 X	=	(Int16)NeuronActivation[0].GetLength(0);
			Int16 Y	=	(Int16)NeuronActivation[0].GetLength(1);
			Int16 Z	=	(Int16)NeuronActivation[0].GetLength(2);
			NewInstance.ResetDimentions(X, Y, Z, TotalSteps);

			Array.Copy(ConsumedEnergy, NewInstance.ConsumedEnergy, TotalSteps);
			Array.Copy(TotalElectricEnergy, NewInstance.TotalElectricEnergy, TotalSteps);
			Array.Copy(TotalMagneticEnergy, NewInstance.TotalMagneticEnergy, TotalSteps);
			
			for (var CntI = 0; CntI < TotalSteps; CntI++) {
				// BlockCopy counts bytes, so the length is cells times 4. For example, 10 by 10 by
				// 5 cells copy 2000 bytes.
				Buffer.BlockCopy(NeuronActivation[CntI], 0, NewInstance.NeuronActivation[CntI], 0, X * Y * Z * sizeof(float));
				Buffer.BlockCopy(ElectricEnergyDistribution[CntI], 0, NewInstance.ElectricEnergyDistribution[CntI], 0, X * Y * Z * sizeof(float));
				Buffer.BlockCopy(MagneticEnergyDistribution[CntI], 0, NewInstance.MagneticEnergyDistribution[CntI], 0, X * Y * Z * sizeof(float));

				for (var CntJ = 0; CntJ < NeuronsSources[CntI].Count; CntJ++) {
					// Only the first three ints of each source entry are copied, into a new array,
					// so the copy shares no arrays with this instance.
					NewInstance.NeuronsSources[CntI].Add(new Int32[3]{NeuronsSources[CntI][CntJ][0], NeuronsSources[CntI][CntJ][1], NeuronsSources[CntI][CntJ][2]});
				}
				for (int CntJ = 0; CntJ < X; CntJ++) {
					for (int CntK = 0; CntK < Y; CntK++) {
						for (int CntL = 0; CntL < Z; CntL++) {
							// Field vectors are copied one by one through their own CloneMe rather
							// than in bulk.
							NewInstance.ElectricCampDistribution[CntI][CntJ, CntK, CntL]	= ElectricCampDistribution[CntI][CntJ, CntK, CntL].CloneMe();
							NewInstance.MagneticCampDistribution[CntI][CntJ, CntK, CntL]	= MagneticCampDistribution[CntI][CntJ, CntK, CntL].CloneMe();
						}	
					}	
				}
			}
			return NewInstance;
		}
	}
}
