/*
 * Loads image files as 8-bit grayscale frames and keeps a downsampled copy of each frame at the
 * surface's X by Y granularity. The two lists stay index-aligned: every add, insert or granularity
 * change rewrites both, and each change stamps LastModified. Callers read by simulation step,
 * which is mapped to a frame by dividing it by StepsPerFrame. CheckFrame can be used before adding
 * a file to report its size and format without changing any state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ManagedCuda.VectorTypes;

namespace MnesicSurfaceContainer
{
	/// <summary>
	/// Result of CheckFrame. Message always gets a value. Width, Height and format are set only
	/// once the bitmap opens, and MyBytes only when the format is supported.
	/// </summary>
	public class CheckFrameFeedback
	{
		public	string			Message;
		public	PixelFormat		MyPixelFormat;
		public	int				Width;
		public	int				Height;
		public	byte[]			MyBytes;

		public CheckFrameFeedback(){}
	}

	public class MnesicSurfaceInput
	{
		/// <summary>
		/// Full-size grayscale frames indexed [x, y]; SurfaceFrames holds the block-averaged copy
		/// at the same list index.
		/// </summary>
		List<byte[,]>			OriginalFrames;
		List<byte[,]>			SurfaceFrames;

		int						StepsPerFrame;
		int						GranularityX;
		int						GranularityY;
		public DateTime			LastModified;

		public MnesicSurfaceInput(int NewStepsPerFrame, Vector3Short NewGranularity)
		{
			OriginalFrames	= new List<byte[,]>();
			SurfaceFrames	= new List<byte[,]>();

			StepsPerFrame	= NewStepsPerFrame;
			GranularityX	= NewGranularity.X;
			GranularityY	= NewGranularity.Y;
			LastModified	= DateTime.Now;
		}
		
		public void UpdateGranularity(Vector3Short NewGranularity)
		{
			GranularityX	= NewGranularity.X;
			GranularityY	= NewGranularity.Y;
			// Only the surface copies are rebuilt from the unchanged originals, so changing
			// granularity never reloads the files.
			for (int CntI = 0; CntI < OriginalFrames.Count; CntI++) {
				SurfaceFrames[CntI] = OriginalFrame2SurfaceFrame(OriginalFrames[CntI]);
			}
			LastModified	= DateTime.Now;
		}
		
		public void UpdateStepsPerFrame(int NewStepsPerFrame)
		{
			StepsPerFrame	= NewStepsPerFrame;
			for (int CntI = 0; CntI < OriginalFrames.Count; CntI++) {
				SurfaceFrames[CntI] = OriginalFrame2SurfaceFrame(OriginalFrames[CntI]);
			}
			LastModified	= DateTime.Now;
		}	

		public void ClearFrames()
		{
			OriginalFrames	= new List<byte[,]>();
			SurfaceFrames	= new List<byte[,]>();
			LastModified	= DateTime.Now;
		}

		// Getters
		public float GetPointActivation(int CntX, int CntY, int StateStep)
		{
			// Steps map to frames by integer division. With 10 steps per frame, step 25 reads
			// frame 2. The value is the raw 0..255 byte, not normalized.
			return SurfaceFrames[StateStep / StepsPerFrame][CntX, CntY];
		}
		
		public int GetStepsPerFrame()
		{
			return StepsPerFrame;
		}
		
		public int GetFramesCount() {
			return OriginalFrames.Count;
		}
		
		public int GetTotalSteps()
		{
			return StepsPerFrame * OriginalFrames.Count;
		}
		
		public byte[] GetImage(int StateStep)
		{
			// BlockCopy flattens the [width, height] array in memory order, so byte x*height + y
			// holds pixel (x, y).
			byte[]	ReturnValue	= new byte[OriginalFrames[StateStep / StepsPerFrame].Length];
			Buffer.BlockCopy(OriginalFrames[StateStep / StepsPerFrame], 0, ReturnValue, 0, ReturnValue.Length);
			return ReturnValue;
		}
		
		public byte[] ToByteStream()
		{
			// The output buffer has a fixed size of 65536 bytes, whatever the frame count.
			byte[] ReturnValue	= new byte[256*256];
			
			for (int CntJ = 0; CntJ < SurfaceFrames.Count; CntJ++) {
				for (int CntI = 0; CntI < SurfaceFrames[CntJ].GetLength(1); CntI++) {
					for (int CntK = 0; CntK < SurfaceFrames[CntJ].GetLength(0); CntK++) {
						// Within a frame, x varies fastest. With 16 by 16 granularity, frame 2 at
						// x 3, y 1 lands at 3 + 16 + 512 = 531.
						ReturnValue[CntK + CntI * SurfaceFrames[CntJ].GetLength(0) + SurfaceFrames[CntJ].Length * CntJ] = SurfaceFrames[CntJ][CntK, CntI];
					}
				}	
			}
			
			return ReturnValue;
		}
		
		public int[] GetImageDims(int StateStep)
		{
			return new int[] { OriginalFrames[StateStep / StepsPerFrame].GetLength(0), OriginalFrames[StateStep / StepsPerFrame].GetLength(1) };
		}
		
		// Input Frames Methods
		public CheckFrameFeedback CheckFrame(string FileName)
		{
			CheckFrameFeedback	ReturnValue	= new CheckFrameFeedback();
				
			// Each failure returns early with only Message set.
			if( !System.IO.File.Exists( FileName ) ) {
				ReturnValue.Message = "File does Not exist : "+FileName;
				return ReturnValue;
			}

			Bitmap		MyBitmap;
			try {
				MyBitmap	= new Bitmap( FileName );
			} catch {
				ReturnValue.Message = "Image Type NOT supported.";
				return ReturnValue;
			}

			ReturnValue.MyPixelFormat = MyBitmap.PixelFormat;
			ReturnValue.Width		=	MyBitmap.Width;
			ReturnValue.Height	 	=	MyBitmap.Height;			
			
			switch(	MyBitmap.PixelFormat ) {
				case PixelFormat.Format24bppRgb:
				case PixelFormat.Format32bppRgb:
				case PixelFormat.Format8bppIndexed:
				case PixelFormat.Format32bppPArgb:
				case PixelFormat.Canonical:
				// Only these formats pass. GetByteArray accepts the same set and throws on any
				// other, so the two lists must stay in step.
				case PixelFormat.Format32bppArgb : ReturnValue.Message = "OK, Pixel Format Supported : "+MyBitmap.PixelFormat.ToString(); break;
				default: ReturnValue.Message = "Pixel Format NOT Supported : "+MyBitmap.PixelFormat.ToString(); break;
			}
			MyBitmap.Dispose();
			
			// Pixel bytes are loaded only when the message marks the format as supported, by
			// reading the file a second time through GetByteArray.
			if (ReturnValue.Message.Contains("OK")) {
				ReturnValue.MyBytes	= new byte[ReturnValue.Width * ReturnValue.Height];
				Buffer.BlockCopy(GetByteArray(FileName), 0, ReturnValue.MyBytes, 0, (ReturnValue.Width * ReturnValue.Height));
			}			
			return ReturnValue;
		}
			
		public void AddFrameToPosition(string FileName, int AddInPosition = -1)
		{
			byte[,]	MyByteArray	= GetByteArray(FileName);
			// -1 appends. Any other value inserts into both lists at the same index, so originals
			// and surface frames stay aligned.
			if (AddInPosition == -1) {
				OriginalFrames.Add(MyByteArray);
				SurfaceFrames.Add(OriginalFrame2SurfaceFrame(MyByteArray));
			} else {
				OriginalFrames.Insert(AddInPosition, MyByteArray);
				SurfaceFrames.Insert(AddInPosition, OriginalFrame2SurfaceFrame(MyByteArray));
			}
			LastModified = DateTime.Now;	
		}		

		private byte[,] GetByteArray(string FileName)
		{
			Bitmap		MyBitmap		= new Bitmap(FileName);
			
			Rectangle 	MyRectangle 	= new Rectangle(0, 0, MyBitmap.Width, MyBitmap.Height);
			BitmapData 	MyBitmapData	= MyBitmap.LockBits(MyRectangle, System.Drawing.Imaging.ImageLockMode.ReadOnly, MyBitmap.PixelFormat);
			int			ByteLength		= MyBitmapData.Stride * MyBitmap.Height;
			IntPtr 		MyPointer 		= MyBitmapData.Scan0;
			byte[] 		MyByteArray 	= new byte[ByteLength];
			Marshal.Copy(MyPointer, MyByteArray, 0, MyByteArray.Length);
			MyBitmap.UnlockBits(MyBitmapData);
			
			byte[,]		ReturnArray	= new byte[MyBitmap.Width, MyBitmap.Height];
			
			// Indexed images take the red channel of the palette colour. Colour images use the
			// weighted sum (2R + 3G + B) / 6, so pure red (255, 0, 0) gives 85 and white gives
			// 255.
			switch(MyBitmap.PixelFormat) {
				case PixelFormat.Format8bppIndexed :
				
					for (var CntY = 0; CntY < MyBitmap.Height; CntY++) {
						for (var CntX = 0; CntX < MyBitmap.Width; CntX++) {
							var	CurrPixel = MyBitmap.GetPixel(CntX, CntY);
							ReturnArray[CntX, CntY] = CurrPixel.R;
						}
					}
				
					break;
				case PixelFormat.Format24bppRgb :
				case PixelFormat.Format32bppRgb :
				case PixelFormat.Format32bppPArgb :
				case PixelFormat.Canonical :
				case PixelFormat.Format32bppArgb :

					for (var CntX = 0; CntX < MyBitmap.Width; CntX++) {
						for (var CntY = 0; CntY < MyBitmap.Height; CntY++) {
							var	CurrPixel = MyBitmap.GetPixel(CntX, CntY);
							ReturnArray[CntX, CntY] = (byte)((CurrPixel.R*2 + CurrPixel.G*3 + CurrPixel.B) / 6);
						}
					}
					break;
				default :
					throw new Exception("Pixel Format Not Supported.");
			}
			MyBitmap.Dispose();
			return ReturnArray;
		}
	
		private byte[,] OriginalFrame2SurfaceFrame(byte[,] OriginalFrame)
		{
			byte[,]	ReturnValue	= new byte[GranularityX, GranularityY];
			for (int CntI = 0; CntI < GranularityX; CntI++) {
				for (int CntJ = 0; CntJ < GranularityY; CntJ++) {
					ReturnValue[CntI, CntJ] = EvaluatePointActivation(CntI, CntJ, OriginalFrame);
				}
			}
			return ReturnValue;
		}
		
		private byte EvaluatePointActivation(int CntX, int CntY, byte[,] CurrFrame)
		{
			// Each surface cell averages a block of floor(width / GranularityX) by floor(height /
			// GranularityY) pixels. For a 100-pixel width and 16 cells, blocks are 6 wide and the
			// last 4 columns are never read.
			var	PixelsCountX	= (int)Math.Floor((float)CurrFrame.GetLength(0) / GranularityX);
			var	PixelsCountY	= (int)Math.Floor((float)CurrFrame.GetLength(1) / GranularityY);
			
			float	Total = 0;
			var	StartX= CntX*PixelsCountX;
			var	StartY= CntY*PixelsCountY;
			for (int CntI = 0; CntI < PixelsCountX; CntI++) {
				for (var CntJ = 0; CntJ < PixelsCountY; CntJ++) {
					Total += CurrFrame[CntI+StartX, CntJ+StartY];
				}
			}
			float	ReturnValue	= Total / (PixelsCountX*PixelsCountY);
			// An average of bytes cannot exceed 255, so this check is a guard before the narrowing
			// cast.
			if (ReturnValue > 255) {
				throw new Exception("Point Evaluation Failed...");
			}
			return (byte)ReturnValue;
		}		
	}
}
