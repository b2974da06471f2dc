using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace JallaRel.Common {
  /// <summary>
  /// Turns GDI+ bitmaps into OLE StdPicture objects for IDE command icons, and builds monochrome
  /// masks from them.
  /// </summary>
  internal class PictureConverter {

    // helper method for loading pictures
    [DllImport("Oleaut32.dll", PreserveSig = false)]
    [return : MarshalAs(UnmanagedType.Interface)]
    private static extern Object OleLoadPicture([In] IStream lpstream,
                                                [In] Int32 lSize,
                                                [In] Boolean fRunmode,
                                                [In] ref Guid riid);
    
    // helper methods for converting from Color to color
    [DllImport("Gdi32.dll")]
    private static extern IntPtr CreateHalftonePalette(IntPtr hdc);
    [DllImport("Oleaut32.dll")]
    private static extern int OleTranslateColor(int clr, IntPtr hpal, IntPtr lpcolorref);


    // helper methods for calculating bitmap size
    [DllImport("Gdi32.dll")]
    private static extern int GetObjectA(int hObject, int nCount, IntPtr lpObject);


    // helper methods for creating a primitive memory image of the picture
    [DllImport("Gdi32.dll")]
    private static extern IntPtr CreateCompatibleDC(IntPtr hDC);
    [DllImport("Gdi32.dll")]
    private static extern IntPtr SelectPalette(IntPtr hdc, IntPtr hpal, bool bForceBkgd);
    [DllImport("Gdi32.dll")]
    private static extern int RealizePalette(IntPtr hdc);
    [DllImport("Gdi32.dll")]
    private static extern IntPtr CreateBitmap(int nWidth, int nHeight,
      int cPlanes, int cBitsPerPel, IntPtr lpvBits);
    [DllImport("Gdi32.dll")]
    private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
    [DllImport("Gdi32.dll")]
    private static extern int SetBkColor(IntPtr hdc, int clrref);
    [DllImport("Gdi32.dll")]
    private static extern int SetTextColor(IntPtr hdc, int clrref);
    [DllImport("Gdi32.dll")]
    private static extern int BitBlt(IntPtr hDestDC, int x, int y,
      int nWidth, int nHeight, IntPtr hSrcDC, int xSrc, int ySrc, int dwRop);


    // helper functions for recoloring a picture by way of a mask
    [DllImport("User32.dll")]
    private static extern IntPtr GetDC(int hwnd);
    [DllImport("User32.dll")]
    private static extern int ReleaseDC(int hwnd, IntPtr hdc);
    [DllImport("Gdi32.dll")]
    private static extern int DeleteDC(IntPtr hdc);


    // helper method for converting Image to Picture
    [DllImport("Oleaut32.dll", PreserveSig = false)]
    [return : MarshalAs(UnmanagedType.Interface)]
    public static extern Object OleCreatePictureIndirect(
                                  [In] ref PictureDesc pictDesc,
                                  [In] ref Guid iid,
                                  bool fOwn);

    /// <summary>
    /// Loads a stdole2.StdPicture from a stream
    /// </summary>
    /// <param name="Stream">Stream containing the image to convert</param>
    /// <returns>stdole2.StdPicture</returns>
    public static stdole.StdPicture LoadPicture(Stream Stream) {
      // Size 0 is passed, so OleLoadPicture reads from the stream's current position. Callers must
      // position the stream first.
      ComStreamAdapter wrapper = new ComStreamAdapter(Stream);
      Guid iid = new Guid("{7BF80980-BF32-101A-8BBB-00AA00300CAB}");
      return (stdole.StdPicture)OleLoadPicture(wrapper, 0, false, ref iid);
    }

    /// <summary>
    /// Converts from System.Drawing.Image to stdole2.StdPicture
    /// </summary>
    /// <param name="Image">Image to convert</param>
    /// <returns>stdole2.StdPicture</returns>
    public static stdole.StdPicture FromBitmap(Bitmap Image) {
      System.IO.Stream stream = new System.IO.MemoryStream();
      Image.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
      // Save leaves the position at the end. Without this rewind, LoadPicture would start reading
      // at the end of the data.
      stream.Seek(0, SeekOrigin.Begin);
      return LoadPicture(stream);
    }

    /// <summary>
    /// Builds a 1 bit per pixel mask of the picture against newBackgroundColor. In a
    /// color-to-monochrome blit, pixels equal to the DC background color become 1 and all others 0.
    /// The returned picture owns the mask bitmap.
    /// </summary>
    public static stdole.StdPicture ConvertWithPalette(stdole.StdPicture backgroundPicture, Color newBackgroundColor) {
      // create a halftone palette for current video adapter
      IntPtr hPal = System.Drawing.Graphics.GetHalftonePalette();

      // retrieve a bitmap description of the picture
      IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BitmapInfo)));
      // Fills a BITMAP header for the picture's handle. Only Width and Height are used below.
      GetObjectA(backgroundPicture.Handle, Marshal.SizeOf(typeof(BitmapInfo)),
        ptr);
      BitmapInfo bitmap = (BitmapInfo)
                        Marshal.PtrToStructure(ptr, typeof(BitmapInfo));
      // The struct has already been copied out, so the buffer can be freed at once.
      Marshal.FreeHGlobal(ptr);

      // get the display context
      IntPtr hdc = GetDC(0);

      // create a device context (DC) compatible with the screen
      // and set the palette and bitmap in the DC
      IntPtr memoryHDC = CreateCompatibleDC(hdc);
      // The previous palette and bitmap are kept so they can be selected back before the DC is
      // deleted.
      IntPtr paletteHandle = SelectPalette(memoryHDC, hPal, true);
      RealizePalette(memoryHDC);
      IntPtr originalBitmapHandle = SelectObject(memoryHDC, (IntPtr)backgroundPicture.Handle);

      // create a 1 bit per pixel monochrome bitmap
      IntPtr maskBitmapHandle = CreateBitmap(bitmap.Width, bitmap.Height, 1, 1, IntPtr.Zero);
      IntPtr maskHDC = CreateCompatibleDC(hdc);
      IntPtr maskOriginalBitmapHandle = SelectObject(maskHDC, maskBitmapHandle);

      // convert the background color to a color index in the device context
      ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
      // Maps the color through the halftone palette to a COLORREF, which is written to ptr.
      OleTranslateColor(ColorTranslator.ToWin32(newBackgroundColor), hPal, ptr);
      int colorRef = Marshal.ReadInt32(ptr);
      Marshal.FreeHGlobal(ptr);

      // set the background color
      SetBkColor(memoryHDC, colorRef);

      // set the color for a monochrome bitmap
      SetTextColor(memoryHDC, 0x000000);

      // blit the picture from the device context into the monochrome bitmap
      BitBlt(maskHDC, 0, 0, bitmap.Width, bitmap.Height, memoryHDC, 0, 0, 0x00CC0020);
      
      // The mask is deselected before DeleteDC so that the bitmap stays valid and can be handed to
      // the picture below.
      SelectObject(maskHDC, maskOriginalBitmapHandle);
      DeleteDC(maskHDC);

      // restore the original bitmap into the memory device context
      SelectObject(memoryHDC, originalBitmapHandle);
      // The source bitmap goes back out of the memory DC, so the caller's picture stays usable.
      SelectPalette(memoryHDC, paletteHandle, true);
      DeleteDC(memoryHDC);
      ReleaseDC(0, hdc);

      // create a picture from the masked bitmap
      PictureDesc pictDesc;
      // PictureType 1 means the handle is a bitmap.
      pictDesc.Size = 16;
      pictDesc.PictureType = 1;
      pictDesc.Handle = maskBitmapHandle;
      pictDesc.Reserved1 = 0;
      pictDesc.Reserved2 = 0;

      Guid IID_IPicture = new Guid("{7BF80980-BF32-101A-8BBB-00AA00300CAB}");
      // fOwn true hands the mask to the picture, which destroys it when released. The caller must
      // not delete maskBitmapHandle.
      return (stdole.StdPicture)OleCreatePictureIndirect(ref pictDesc, ref IID_IPicture, true);
    }


    /// <summary>
    /// Exposes a .NET Stream as a COM IStream so OleLoadPicture can read from it.
    /// </summary>
    [ComVisibleAttribute(true)]
    private class ComStreamAdapter : System.Runtime.InteropServices.ComTypes.IStream {
      private const int E_NOTIMPL = unchecked((int)0x80004001);

      private Stream _Stream;

      public ComStreamAdapter(Stream stream) {
        _Stream = stream;
      }

      /// <summary>
      /// read can be smaller than cb near the end of the stream. The actual count is reported back.
      /// </summary>
      public void Read(byte[] pv, int cb, IntPtr pcbRead) {
        int read = _Stream.Read(pv, 0, cb);
        if (pcbRead != IntPtr.Zero)
          System.Runtime.InteropServices.Marshal.WriteInt32(pcbRead, read);
      }

      /// <summary>
      /// Stream.Write writes all cb bytes or throws, so cb is reported as written.
      /// </summary>
      public void Write(byte[] pv, int cb, IntPtr pcbWritten) {
        _Stream.Write(pv, 0, cb);
        if (pcbWritten != IntPtr.Zero)
          System.Runtime.InteropServices.Marshal.WriteInt32(pcbWritten, cb);
      }

      public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) {
        // The COM seek origins 0, 1 and 2 have the same values as Begin, Current and End, which is
        // what makes this cast work.
        long pos = _Stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
        if (plibNewPosition != IntPtr.Zero)
          System.Runtime.InteropServices.Marshal.WriteInt64(plibNewPosition, pos);
      }

      public void SetSize(long libNewSize) {
        _Stream.SetLength(libNewSize);
      }

      public void CopyTo(System.Runtime.InteropServices.ComTypes.IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) {
        // needs to return the number of bytes written in pcbWritten and pcbRead
        if (pcbRead != IntPtr.Zero)
          System.Runtime.InteropServices.Marshal.WriteInt64(pcbRead, 0);
        if (pcbWritten != IntPtr.Zero)
          System.Runtime.InteropServices.Marshal.WriteInt64(pcbWritten, 0);
      }

      public void Commit(int grfCommitFlags) {
        _Stream.Flush();
      }

      /// <summary>
      /// Revert and region locking do nothing. Stat and Clone fail with E_NOTIMPL.
      /// </summary>
      public void Revert() { }
      public void LockRegion(long libOffset, long cb, int dwLockType) { }
      public void UnlockRegion(long libOffset, long cb, int dwLockType) { }
      public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag) { throw new COMException("Stat is not supported.", E_NOTIMPL); }
      public void Clone(out System.Runtime.InteropServices.ComTypes.IStream ppstm) { throw new COMException("Clone is not supported.", E_NOTIMPL); }
    } // ComStreamAdapter

    // for converting System.Drawing.Image to Picture object
    [StructLayout(LayoutKind.Sequential)]
    public struct PictureDesc {
      [MarshalAs(UnmanagedType.U4)]
      internal int Size;

      [MarshalAs(UnmanagedType.U4)]
      public int PictureType;

      internal IntPtr Handle;

      [MarshalAs(UnmanagedType.U4)]
      internal int Reserved1;

      [MarshalAs(UnmanagedType.U4)]
      internal int Reserved2;
    };

    // for calculating bitmap size
    [StructLayout(LayoutKind.Sequential)]
    private struct BitmapInfo {
      public int Type;
      public int Width, Height;
      public int WidthBytes;
      public short Planes, BitsPerPixel;
      public int Bits;
    }
  } // PictureConverter
}
