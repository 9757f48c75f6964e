/*
 * Reads the PTX kernel text embedded in the CudaUtilities assembly and checks its four entry
 * points and the 65536-byte constant input. It then checks that GPUCheck finds no device on this
 * machine and that the private DeviceID is left at -1.
 */
using System.IO;
using System.Reflection;
using MnesicSurfaceContainer;
using Xunit;

public class L4_GpuTests
{
    [Fact]
    public void L4_KernelsAreEmbeddedAndNoDeviceIsFoundHere()
    {
        var Assembly = typeof(CudaUtilities).Assembly;
        string Ptx;
        using (var Reader = new StreamReader(Assembly.GetManifestResourceStream("MnesicSurfaceContainer.Kernel.ptx")))
            Ptx = Reader.ReadToEnd();
        foreach (var Entry in new[] { "DoOneHalfStep", "DoSecondHalfStep", "DoOneStep", "CalcScore" })
            Assert.Contains(".entry " + Entry + "(", Ptx);
        // The size matches the 65536-byte stream that MnesicSurfaceInput.ToByteStream produces.
        Assert.Contains(".const .align 1 .b8 MyInput[65536];", Ptx);

        var Cuda = new CudaUtilities();
        Cuda.GPUCheck();
        Assert.Empty(Cuda.GPUDevicesProperties);
        // DeviceID is private, so reflection reads it.
        Assert.Equal(-1, typeof(CudaUtilities).GetField("DeviceID", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Cuda));
    }
}
