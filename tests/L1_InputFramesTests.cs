/*
 * Checks MnesicSurfaceInput on small drawn images. It covers frame checking, inserting and
 * appending frames, mapping steps to frames, averaging pixel blocks down to the granularity,
 * reading images and the byte stream back, and changing granularity and steps per frame on frames
 * already loaded. Missing files, non-image files and image edges that do not fill a whole block
 * are also tested.
 */
using System.Drawing.Imaging;
using System.IO;
using MnesicSurfaceContainer;
using Xunit;

public class L1_InputFramesTests
{
    [Fact]
    public void L1_FramesAreCheckedLoadedAveragedAndReadBack()
    {
        var Dir = Images.TempDir();
        // Left half 40, right half 200 on a 4x2 image; a second, plain 100 image.
        var Halves = Images.Draw(Dir, "halves.png", 4, 2, (X, Y) => X < 2 ? 40 : 200);
        var Plain = Images.Draw(Dir, "plain.png", 4, 2, (X, Y) => 100);
        // With 3 steps per frame and granularity 2x1x1, the 4x2 image is averaged into two points
        // along X and one along Y.
        var Input = new MnesicSurfaceInput(3, new Vector3Short(2, 1, 1));

        var Feedback = Input.CheckFrame(Halves);
        Assert.StartsWith("OK, Pixel Format Supported", Feedback.Message);
        Assert.Equal(PixelFormat.Format32bppArgb, Feedback.MyPixelFormat);
        Assert.Equal(4, Feedback.Width);
        Assert.Equal(2, Feedback.Height);
        // One byte per pixel: 4 * 2 = 8.
        Assert.Equal(8, Feedback.MyBytes.Length);

        Input.AddFrameToPosition(Halves);
        // Position 0 inserts Plain before Halves, which was appended earlier.
        Input.AddFrameToPosition(Plain, 0);
        Assert.Equal(2, Input.GetFramesCount());
        // 2 frames * 3 steps = 6 steps.
        Assert.Equal(6, Input.GetTotalSteps());
        // Steps 0..2 read the inserted frame, 3..5 the appended one.
        Assert.Equal(100, Input.GetPointActivation(1, 0, 2));
        // Step 3 is the first step of Halves. Point (0,0) covers its left two columns, all 40.
        Assert.Equal(40, Input.GetPointActivation(0, 0, 3));
        Assert.Equal(200, Input.GetPointActivation(1, 0, 5));
        Assert.Equal(new[] { 4, 2 }, Input.GetImageDims(3));
        // Bytes run column by column (X outer, Y inner), so the two 40 columns come first.
        Assert.Equal(new byte[] { 40, 40, 40, 40, 200, 200, 200, 200 }, Input.GetImage(4));
        var Stream = Input.ToByteStream();
        // The stream has a fixed length of 65536, matching the MyInput constant checked in the
        // kernel test.
        Assert.Equal(65536, Stream.Length);
        // Frame 0 gives points 100, 100, then frame 1 gives 40, 200.
        Assert.Equal(new byte[] { 100, 100, 40, 200 }, new[] { Stream[0], Stream[1], Stream[2], Stream[3] });

        Input.UpdateGranularity(new Vector3Short(1, 1, 1));
        // A single point now averages all 8 pixels: (4*40 + 4*200) / 8 = 120.
        Assert.Equal(120, Input.GetPointActivation(0, 0, 3));
        Input.UpdateStepsPerFrame(5);
        // 2 frames * 5 steps = 10; step 9 is the last step of the Halves frame.
        Assert.Equal(10, Input.GetTotalSteps());
        Assert.Equal(120, Input.GetPointActivation(0, 0, 9));
        Input.ClearFrames();
        Assert.Equal(0, Input.GetTotalSteps());
    }

    [Fact]
    public void CheckFrame_SaysWhenTheFileIsMissingOrNotAnImage()
    {
        var Dir = Images.TempDir();
        var Input = new MnesicSurfaceInput(1, new Vector3Short(1, 1, 1));
        var Missing = Path.Combine(Dir, "none.png");
        // A missing file is reported with its full path.
        Assert.Equal("File does Not exist : " + Missing, Input.CheckFrame(Missing).Message);

        var Text = Path.Combine(Dir, "notes.txt");
        File.WriteAllText(Text, "not an image");
        var Feedback = Input.CheckFrame(Text);
        Assert.Equal("Image Type NOT supported.", Feedback.Message);
        // A file that is not an image yields no bytes.
        Assert.Null(Feedback.MyBytes);
    }

    [Fact]
    public void Averaging_UsesWholeBlocksAndDropsTheLeftoverEdge()
    {
        var Dir = Images.TempDir();
        // 5x4 onto 2x2: blocks of 2x2 pixels, the fifth column is ignored.
        var Frame = Images.Draw(Dir, "grid.png", 5, 4, (X, Y) => X == 4 ? 255 : X * 10 + Y * 50);
        var Input = new MnesicSurfaceInput(1, new Vector3Short(2, 2, 1));
        Input.AddFrameToPosition(Frame);
        // Block (0,0) covers X 0..1 and Y 0..1, giving 0, 10, 50, 60 and an integer average of 30.
        Assert.Equal((0 + 10 + 50 + 60) / 4, Input.GetPointActivation(0, 0, 0));
        Assert.Equal((20 + 30 + 70 + 80) / 4, Input.GetPointActivation(1, 0, 0));
        // (100+110+150+160)/4 = 130; (120+130+170+180)/4 = 150
        Assert.Equal(130, Input.GetPointActivation(0, 1, 0));
        Assert.Equal(150, Input.GetPointActivation(1, 1, 0));
    }
}
