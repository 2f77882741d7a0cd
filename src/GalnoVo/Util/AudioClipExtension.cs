/*
 * Turns an AudioClip's interleaved float samples into raw bytes and back, and into a 16-bit PCM
 * WAV file. GetData and SetData copy the 32-bit floats byte for byte, while GetData16 scales each
 * sample to a short. EncodeToWAV wraps that 16-bit output in a 44-byte header, which it writes
 * after the data.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace GalnoVo.Util
{
    public static class AudioClipExtension
    {
        public static byte[] GetData(this AudioClip clip)
        {
            // Holds one float per sample per channel: a 2-channel clip of 1000 samples needs 2000
            // floats, which is 8000 bytes below.
            var samples = new float[clip.samples*clip.channels];
            clip.GetData(samples, 0);

            byte[] bytes = new byte[samples.Length*4];
            Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);

            return bytes;
        }

        public static void SetData(this AudioClip clip, byte[] bytes)
        {
            // Four bytes make one float, so an 8000-byte array becomes 2000 samples, written from
            // the clip's start.
            var samples = new float[bytes.Length / 4];
            Buffer.BlockCopy(bytes, 0, samples, 0, bytes.Length);
            clip.SetData(samples, 0);
        }

        public static byte[] GetData16(this AudioClip clip)
        {
            float[] samples = new float[clip.samples*clip.channels];
            clip.GetData(samples, 0);

            Byte[] bytesData = new Byte[samples.Length*2];
            var rescaleFactor = 32767;
            for (int i = 0; i < samples.Length; i++)
            {
                // Scaling by 32767 maps 1.0 to 32767, and -0.5 to -16383 because the cast
                // truncates toward zero.
                short intData = (short)(samples[i] * rescaleFactor);
                Byte[] byteArr = BitConverter.GetBytes(intData);
                // Each short takes two bytes, in the machine's byte order, at offset i * 2.
                byteArr.CopyTo(bytesData, i*2);
            }
            return bytesData;
        }

        public static byte[] EncodeToWAV(this AudioClip clip)
        {
            byte[] wavBytes = null;

            using (MemoryStream stream = new MemoryStream())
            {
                // Reserving 44 zero bytes lets the data go in first, so the header can use the
                // final stream length; Seek then returns to overwrite the placeholder.
                stream.Write(new byte[44], 0, 44); //HEADER
                byte[] data = GetData16(clip);
                stream.Write(data, 0, data.Length); //DATA
                stream.Seek(0, SeekOrigin.Begin);

                Byte[] riff = Encoding.UTF8.GetBytes("RIFF");
                stream.Write(riff, 0, 4);

                // Stream.Length is a long, so only the first four of its eight bytes are written;
                // the size leaves out these 8 bytes, so 44 + 8000 gives 8036.
                Byte[] chunkSize = BitConverter.GetBytes(stream.Length - 8);
                stream.Write(chunkSize, 0, 4);

                Byte[] wave = Encoding.UTF8.GetBytes("WAVE");
                stream.Write(wave, 0, 4);

                Byte[] fmt = Encoding.UTF8.GetBytes("fmt ");
                stream.Write(fmt, 0, 4);

                Byte[] subChunk1 = BitConverter.GetBytes(16);
                stream.Write(subChunk1, 0, 4);

                UInt16 audioFormat = 0x0001;
                UInt16 two = 2;

                Byte[] audioFormatBytes = BitConverter.GetBytes(audioFormat);
                stream.Write(audioFormatBytes, 0, 2);

                // clip.channels is an int, and writing its first two bytes fills the 16-bit field
                // on little-endian machines.
                Byte[] numChannels = BitConverter.GetBytes(clip.channels);
                stream.Write(numChannels, 0, 2);

                Byte[] sampleRate = BitConverter.GetBytes(clip.frequency);
                stream.Write(sampleRate, 0, 4);

                // Bytes per second for 16-bit samples: 44100 Hz stereo gives 44100 * 2 * 2 =
                // 176400.
                Byte[] byteRate = BitConverter.GetBytes(clip.frequency * clip.channels * 2);
                stream.Write(byteRate, 0, 4);

                UInt16 blockAlign = (UInt16)(clip.channels * two);
                stream.Write(BitConverter.GetBytes(blockAlign), 0, 2);

                UInt16 bitsPerSample = 16;

                Byte[] bitsPerSampleBytes = BitConverter.GetBytes(bitsPerSample);
                stream.Write(bitsPerSampleBytes, 0, 2);

                Byte[] datastring = Encoding.UTF8.GetBytes("data");
                stream.Write(datastring, 0, 4);

                Byte[] subChunk2 = BitConverter.GetBytes(clip.samples * clip.channels * 2);
                stream.Write(subChunk2, 0, 4);

                
                // The position now sits at 44, but ToArray returns the whole buffer, including the
                // data.
                wavBytes = stream.ToArray();
            }

            return wavBytes;
        }
    }
}
