// Device code of CudaUtilities: it evaluates one surface on the GPU as MnesicSurface evaluates it
// on the CPU. Compiled to PTX by the build and embedded as MnesicSurfaceContainer.Kernel.ptx.
//
// Globals: 0 total steps, 1 steps per frame, 2 X, 3 Y, 4 Z, then the offsets in Result of the
// activations, the per-step consumption, electric energy and magnetic energy.
// Description: 16 bytes per cell at (z*X*Y + y*X + x)*16: function, endurance, refractory period,
// threshold, magnitude, Phi (short, low byte first), Theta (short, low byte first).
// Connectivity: the X, Y and Z planes, X*Y*Z bytes each, indexed x + y*X + z*X*Y.
// Sources: per step a list of (x, y, z) bytes at Step*3*X*Y*Z; its count is SourcesSize[Step].

#define G_STEPS 0
#define G_STEPSPERFRAME 1
#define G_X 2
#define G_Y 3
#define G_Z 4
#define G_ACTIVATIONS 5
#define G_CONSUMED 6
#define G_ELECTRIC 7
#define G_MAGNETIC 8

#define IMPULSE 0
#define LINEAR 1
#define QUADRATIC 2

#define TERM_ENERGY 0x1
#define TERM_CONSUMPTION 0x2
#define TERM_DISTANCE 0x4
#define TERM_SOURCES 0x8

#define MAX_STEPS 1024

// The frames as MnesicSurfaceInput.ToByteStream lays them out: X fastest, one frame after another.
__constant__ unsigned char MyInput[65536];

__device__ int CellIndex(const int* Globals, int x, int y, int z)
{
    return x + y * Globals[G_X] + z * Globals[G_X] * Globals[G_Y];
}

__device__ float Activation(const int* Globals, const float* Result, int Step, int x, int y, int z)
{
    int Cells = Globals[G_X] * Globals[G_Y] * Globals[G_Z];
    return Result[Globals[G_ACTIVATIONS] + Step * Cells + CellIndex(Globals, x, y, z)];
}

__device__ float InputAt(const int* Globals, int x, int y, int Step)
{
    int Frame = Step / Globals[G_STEPSPERFRAME];
    return (float)MyInput[x + y * Globals[G_X] + Frame * Globals[G_X] * Globals[G_Y]];
}

__device__ float Connectivity(const int* Globals, const unsigned char* Matrix, int Plane, int x, int y, int z)
{
    int Cells = Globals[G_X] * Globals[G_Y] * Globals[G_Z];
    return Matrix[Plane * Cells + CellIndex(Globals, x, y, z)] / 255.0f;
}

// MnesicSurface.CalcActivationPotential for the cell (x, y, z) at Step.
__device__ void FirstHalf(const int* Globals, int Step, int z, const unsigned char* Description, const unsigned char* Matrix,
                          float* Result, unsigned char* Sources, int* SourcesSize)
{
    int x = threadIdx.x;
    int y = threadIdx.y;
    int X = Globals[G_X], Y = Globals[G_Y], Z = Globals[G_Z];
    if (x >= X || y >= Y || z >= Z) return;
    int Cells = X * Y * Z;
    const unsigned char* Cell = Description + CellIndex(Globals, x, y, z) * 16;
    float Threshold = Cell[3] / 255.0f;
    int Refractory = Cell[2];
    int Endurance = Cell[1];

    float ActivationOnStep = 0;
    float PrevActivation = Step == 0 ? 0 : Activation(Globals, Result, Step - 1, x, y, z);
    bool ThresholdPassed = false;

    if (PrevActivation == 0)
    {
        float VecX1, VecX2, VecY1, VecY2, VecZ1, VecZ2;
        if (Step == 0)
        {
            VecX1 = VecX2 = VecY1 = VecY2 = VecZ2 = 0;
            VecZ1 = z == 0 ? InputAt(Globals, x, y, Step) * 3 : 0;
        }
        else
        {
            int P = Step - 1;
            VecX1 = x == 0 ? 0 : Connectivity(Globals, Matrix, 0, x, y, z) * Activation(Globals, Result, P, x - 1, y, z);
            VecX2 = x == X - 1 ? 0 : Connectivity(Globals, Matrix, 0, x + 1, y, z) * Activation(Globals, Result, P, x + 1, y, z);
            VecY1 = y == 0 ? 0 : Connectivity(Globals, Matrix, 1, x, y, z) * Activation(Globals, Result, P, x, y - 1, z);
            VecY2 = y == Y - 1 ? 0 : Connectivity(Globals, Matrix, 1, x, y + 1, z) * Activation(Globals, Result, P, x, y + 1, z);
            VecZ1 = z == 0 ? InputAt(Globals, x, y, Step) : Connectivity(Globals, Matrix, 2, x, y, z) * Activation(Globals, Result, P, x, y, z - 1);
            VecZ2 = z == Z - 1 ? 0 : Connectivity(Globals, Matrix, 2, x, y, z + 1) * Activation(Globals, Result, P, x, y, z + 1);
        }
        int Back = 0;
        while (Step - Back - 1 >= 0 && Activation(Globals, Result, Step - Back - 1, x, y, z) == 0) Back++;
        ThresholdPassed = (VecX1 + VecX2 + VecY1 + VecY2 + VecZ1 + VecZ2) / 3 > Threshold &&
                          (Back >= Refractory || Step - Back - 1 < 0);
    }

    if (PrevActivation > 0 || ThresholdPassed)
    {
        int Iterations = 0;
        while (Step - Iterations - 1 >= 0 && Activation(Globals, Result, Step - Iterations - 1, x, y, z) != 0) Iterations++;
        if (Iterations < Endurance)
        {
            float Selector = Endurance % 2 == 0 ? (Endurance + 1.0f) / 2 : ceilf(Endurance / 2.0f);
            float Offset = (Iterations + 1 - Selector) * 2 / max(Endurance - 1, 1);
            switch (Cell[0])
            {
                case IMPULSE: ActivationOnStep = 1; break;
                case LINEAR: ActivationOnStep = -fabsf(Offset * 0.999f) + 1; break;
                case QUADRATIC: ActivationOnStep = (float)(-pow((double)Offset, 2.0)) * 0.999f + 1; break;
                default: ActivationOnStep = 0; break;
            }
        }
    }

    Result[Globals[G_ACTIVATIONS] + Step * Cells + CellIndex(Globals, x, y, z)] = ActivationOnStep;
    if (ActivationOnStep > 0)
    {
        int Slot = atomicAdd(&SourcesSize[Step], 1);
        unsigned char* Entry = Sources + Step * 3 * Cells + Slot * 3;
        Entry[0] = (unsigned char)x;
        Entry[1] = (unsigned char)y;
        Entry[2] = (unsigned char)z;
    }
}

// CampsFromListOfsSources, CalcPotentialEMEnergies and CalcConsumption for the cell (x, y, z).
__device__ void SecondHalf(const int* Globals, int Step, int z, const unsigned char* Description, float* Result,
                           const unsigned char* Sources, const int* SourcesSize)
{
    int x = threadIdx.x;
    int y = threadIdx.y;
    int X = Globals[G_X], Y = Globals[G_Y], Z = Globals[G_Z];
    if (x >= X || y >= Y || z >= Z) return;
    int Cells = X * Y * Z;
    float E[3] = {0, 0, 0};
    float M[3] = {0, 0, 0};
    for (int Src = 0; Src < SourcesSize[Step]; Src++)
    {
        const unsigned char* Entry = Sources + Step * 3 * Cells + Src * 3;
        const unsigned char* Cell = Description + CellIndex(Globals, Entry[0], Entry[1], Entry[2]) * 16;
        short Phi = (short)(Cell[5] | (Cell[6] << 8));
        short Theta = (short)(Cell[7] | (Cell[8] << 8));
        double PhiR = Phi * 3.14159265358979323846 / 180.0;
        double ThetaR = Theta * 3.14159265358979323846 / 180.0;
        float D[3] = {(float)(sin(PhiR) * cos(ThetaR)), (float)(sin(PhiR) * sin(ThetaR)), (float)cos(PhiR)};
        float Mag = Cell[4] / 255.0f * Activation(Globals, Result, Step, Entry[0], Entry[1], Entry[2]);
        float R[3] = {(float)(x - Entry[0]), (float)(y - Entry[1]), (float)(z - Entry[2])};
        float RMag = sqrtf(R[0] * R[0] + R[1] * R[1] + R[2] * R[2]);
        if (RMag == 0) continue;
        float N[3] = {R[0] / RMag, R[1] / RMag, R[2] / RMag};
        float P[3] = {D[0] * Mag, D[1] * Mag, D[2] * Mag};
        float Dot = P[0] * N[0] + P[1] * N[1] + P[2] * N[2];
        float Scale = (float)(1 / pow((double)RMag, 3.0));
        float C[3] = {D[1] * N[2] - D[2] * N[1], D[2] * N[0] - D[0] * N[2], D[0] * N[1] - D[1] * N[0]};
        float MScale = -(Mag / (RMag * RMag));
        for (int K = 0; K < 3; K++)
        {
            E[K] += (N[K] * (3 * Dot) - P[K]) * Scale;
            M[K] += C[K] * MScale;
        }
    }
    float EMag = sqrtf(E[0] * E[0] + E[1] * E[1] + E[2] * E[2]);
    float MMag = sqrtf(M[0] * M[0] + M[1] * M[1] + M[2] * M[2]);
    atomicAdd(&Result[Globals[G_ELECTRIC] + Step], (float)pow((double)EMag, 2.0));
    atomicAdd(&Result[Globals[G_MAGNETIC] + Step], (float)pow((double)MMag, 2.0));
    atomicAdd(&Result[Globals[G_CONSUMED] + Step], Activation(Globals, Result, Step, x, y, z));
}

extern "C" __global__ void DoOneHalfStep(const int* Globals, int Step, int Z, const unsigned char* Description, const unsigned char* Connectivity,
                                         float* Result, unsigned char* Sources, int* SourcesSize, float* Debug)
{
    FirstHalf(Globals, Step, Z, Description, Connectivity, Result, Sources, SourcesSize);
}

extern "C" __global__ void DoSecondHalfStep(const int* Globals, int Step, int Z, const unsigned char* Description,
                                            float* Result, unsigned char* Sources, int* SourcesSize, float* Debug)
{
    SecondHalf(Globals, Step, Z, Description, Result, Sources, SourcesSize);
}

extern "C" __global__ void DoOneStep(const int* Globals, int Step, int Z, const unsigned char* Description, const unsigned char* Connectivity,
                                     float* Result, unsigned char* Sources, int* SourcesSize, float* Debug)
{
    FirstHalf(Globals, Step, Z, Description, Connectivity, Result, Sources, SourcesSize);
    __syncthreads();
    SecondHalf(Globals, Step, Z, Description, Result, Sources, SourcesSize);
}

// One thread per step gathers that step's terms; thread 0 adds them in step order and scores, as
// MnesicSurface.CalculateTotal*, CalculateAvDistance and CalculateScore do. Scores: score, total
// energy, total consumption, average distance, source count.
extern "C" __global__ void CalcScore(const int* Globals, const float* Result, const unsigned char* Sources, const int* SourcesSize,
                                     int ScoreFunction, const float* ScoreParams, float* Scores, float* Debug)
{
    __shared__ float StepEnergy[MAX_STEPS];
    __shared__ float StepConsumption[MAX_STEPS];
    __shared__ double StepDistance[MAX_STEPS];
    __shared__ int StepPairs[MAX_STEPS];
    __shared__ int StepSources[MAX_STEPS];
    int Steps = Globals[G_STEPS];
    int Cells = Globals[G_X] * Globals[G_Y] * Globals[G_Z];
    int Step = threadIdx.x;
    if (Step < Steps && Step < MAX_STEPS)
    {
        StepEnergy[Step] = Result[Globals[G_ELECTRIC] + Step];
        StepConsumption[Step] = Result[Globals[G_CONSUMED] + Step];
        StepSources[Step] = SourcesSize[Step];
        double Distance = 0;
        int Pairs = 0;
        const unsigned char* List = Sources + Step * 3 * Cells;
        for (int A = 0; A < SourcesSize[Step] - 1; A++)
        {
            for (int B = A + 1; B < SourcesSize[Step]; B++)
            {
                double DX = List[A * 3] - List[B * 3];
                double DY = List[A * 3 + 1] - List[B * 3 + 1];
                double DZ = List[A * 3 + 2] - List[B * 3 + 2];
                Distance += sqrt(pow(DX, 2.0) + pow(DY, 2.0) + pow(DZ, 2.0));
                Pairs++;
            }
        }
        StepDistance[Step] = Distance;
        StepPairs[Step] = Pairs;
    }
    __syncthreads();
    if (Step != 0) return;

    float TotalEnergy = 0, TotalConsumption = 0, TotalSourceCount = 0;
    double AverageDistance = 0;
    int Pairs = 0;
    for (int S = 0; S < Steps && S < MAX_STEPS; S++)
    {
        TotalEnergy += StepEnergy[S];
        TotalConsumption += StepConsumption[S];
        TotalSourceCount += StepSources[S];
        AverageDistance += StepDistance[S];
        Pairs += StepPairs[S];
    }
    if (TotalConsumption == 0) TotalConsumption = 1;
    AverageDistance = AverageDistance / Pairs;

    bool ManageEnergy = (ScoreFunction & TERM_ENERGY) != 0;
    bool ManageConsumption = (ScoreFunction & TERM_CONSUMPTION) != 0;
    bool ManageDistance = (ScoreFunction & TERM_DISTANCE) != 0;
    bool ManageSources = (ScoreFunction & TERM_SOURCES) != 0;
    float TermEnergy = 1, TermConsumption = 1, TermDistance = 1, TermSources = 1;
    float Score;

    if (ManageEnergy && ScoreParams[0] != 0)
    {
        TermEnergy = fabsf(TotalEnergy / Steps - ScoreParams[0]);
        if (TermEnergy < 1) TermEnergy = 1;
    }
    if (ManageConsumption && ScoreParams[1] != 0)
    {
        TermConsumption = fabsf(TotalConsumption / Steps - ScoreParams[1]);
        if (TermConsumption < 1) TermConsumption = 1;
    }
    if (ManageDistance && ScoreParams[2] != 0)
    {
        TermDistance = (float)fabs(AverageDistance - ScoreParams[2]);
        if (TermDistance < 0.3) TermDistance = 0.3f;
    }
    if (ManageSources && ScoreParams[3] != 0)
    {
        TermSources = fabsf(TotalSourceCount / Steps - ScoreParams[3]);
        if (TermSources < 3) TermSources = 3;
    }

    if ((ManageDistance && isnan(AverageDistance)) || (ManageSources && ScoreParams[3] == 0 && TotalSourceCount == 0))
    {
        Score = 0;
    }
    else
    {
        float Numerator = (ManageEnergy && ScoreParams[0] == 0 ? TotalEnergy / Steps : 1) *
                          (ManageDistance && ScoreParams[2] == 0 ? (float)AverageDistance : 1);
        float Denominator = (ManageEnergy && ScoreParams[0] != 0 ? TermEnergy : 1) *
                            (ManageDistance && ScoreParams[2] != 0 ? TermDistance : 1) *
                            (ManageSources ? (ScoreParams[3] == 0 ? TotalSourceCount / Steps : TermSources) : 1) *
                            (ManageConsumption ? (ScoreParams[1] == 0 ? TotalConsumption / Steps : TermConsumption) : 1);
        Score = Numerator / Denominator;
    }
    Scores[0] = Score;
    Scores[1] = TotalEnergy;
    Scores[2] = TotalConsumption;
    Scores[3] = (float)AverageDistance;
    Scores[4] = TotalSourceCount;
}
