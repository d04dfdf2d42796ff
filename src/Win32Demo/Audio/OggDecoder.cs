/*
 * Decodes an Ogg file held in memory through a native library: the input array is pinned while
 * OggDecode runs, the returned native buffer is copied into a managed array, and that buffer is
 * then released with OggFreeBuffer.
 */
using System;
using System.Runtime.InteropServices;

namespace Miko2.Win32Demo.Audio {
  public static class OggDecoder {
    [DllImport("oggdec.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern void OggDecode(IntPtr lpInputBuffer, uint nInputBufferSize, out IntPtr lpOutputBuffer, out uint nOutputBufferSize, out int nChannels);

    [DllImport("oggdec.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern void OggFreeBuffer(IntPtr lpBuffer);

    public static unsafe byte[] Decode(byte[] oggData, out int channels) {
      IntPtr outputBuffer;
      uint outputBufferSize;
      uint oggDataLength = (uint)oggData.Length;
      fixed (byte* inputBufferPtr = oggData) {
        OggDecode((IntPtr)inputBufferPtr, oggDataLength, out outputBuffer, out outputBufferSize, out channels);
      }
      // The copy length is outputBufferSize times 2 times channels bytes; 1000 with 2 channels
      // gives 4000 bytes.
      var outputData = new byte[(outputBufferSize * 2) * channels];
      Marshal.Copy(outputBuffer, outputData, 0, (int)outputBufferSize * 2 * channels);
      OggFreeBuffer(outputBuffer);
      return outputData;
    }
  }
}
