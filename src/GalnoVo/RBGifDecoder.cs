using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace GalnoVo
{
    /// <summary>
    /// Decodes a GIF stream into full-canvas frames of width*height*4 bytes; each frame is
    /// composited over the previous one, so Frames holds finished images rather than raw
    /// sub-rectangles.
    /// </summary>
    [System.Serializable]
    public class RBGifDecoder
    {
        /// <summary>
        /// Stream decoder states
        /// </summary>
        public enum Status
        {
            Ok,
            FormatError,
            Error
        }

        [System.Serializable]
        public class RBGifFrame
        {
            /// <summary>
            /// Full-canvas pixels, 4 bytes per pixel, with the bottom canvas row stored first.
            /// </summary>
            public byte[] Image;
            /// <summary>
            /// Seconds, converted from the GIF delay in hundredths: 10 becomes 0.1.
            /// </summary>
            public float Delay;

            public RBGifFrame(byte[] image, float delay)
            {
                Image = image;
                Delay = delay;
            }
        }

        private int blockSize;

        private int disposeMethod;
        private int lastDisposeMethod;
        private bool transparent;
        private float delay;
        private int _transparentColorIndex;

        long imageDataOffset;

        /// <summary>
        /// Max decoder pixel stack size
        /// </summary>
        private const int MAX_STACK_SIZE = 4096;

        private short[] prefix;
        private byte[] suffix;
        private byte[] pixelStack;
        private byte[] pixels;


        //
        // Fields
        //
        /// <summary>
        /// The Stream where the Gif should be read from.
        /// </summary>
        private Stream inStream;

        public List<RBGifFrame> Frames = new List<RBGifFrame>();

        public bool IsAllFramesRead { get; private set; }

        /// <summary>
        /// The Status enum value representing the current status of this decoder.
        /// </summary>
        private Status status;

        /// <summary>
        /// Full image width
        /// </summary>
        private int width;

        /// <summary>
        /// Full image height
        /// </summary>
        private int height;

        /// <summary>
        /// Global Color Table is used or not
        /// </summary>
        private bool globalColorTableFlag;

        /// <summary>
        /// Size of Global Color Table
        /// </summary>
        private int globalColorTableSize;

        /// <summary>
        /// Global Color Table for frames
        /// </summary>
        private int[] globalColorTable;

        /// <summary>
        /// Local Color Table for frames
        /// </summary>
        private int[] localColorTable;

        /// <summary>
        /// Active Color Table
        /// </summary>
        private int[] activeColorTable;

        private int backgroundColorIndex;

        private int backgroundColor;

        /// <summary>
        /// Last frame background color
        /// </summary>
        private int lastBackgroundColor;

        /// <summary>
        /// Local Color Table is used or not
        /// </summary>
        private bool localColorTableFlag;

        private bool interlace;

        /// <summary>
        /// Size of Local Color Table
        /// </summary>
        private int localColorTableSize;

        /// <summary>
        /// Current frame X offset
        /// </summary>
        private int ix;

        /// <summary>
        /// Current frame Y offset
        /// </summary>
        private int iy;

        /// <summary>
        /// Curernt frame width
        /// </summary>
        private int iw;

        /// <summary>
        /// Current frame height
        /// </summary>
        private int ih;

        /// <summary>
        /// Last frame X offset
        /// </summary>
        private int lix;

        /// <summary>
        /// Last frame Y offset
        /// </summary>
        private int liy;

        /// <summary>
        /// Last frame width
        /// </summary>
        private int liw;

        /// <summary>
        /// Last frame height
        /// </summary>
        private int lih;

        /// <summary>
        /// Current frame image
        /// </summary>
        private int[] image;

        private byte[] bimage;

        private int countOfRepeat = 1;

        /// <summary>
        /// 256 bytes holds any data sub-block, since its length byte caps it at 255.
        /// </summary>
        private readonly byte[] block = new byte[256];

        private int DisposeMethod
        {
            get
            {
                return disposeMethod;
            }
        }

        private int LastDisposeMethod
        {
            get
            {
                return lastDisposeMethod;
            }
        }

        private bool Transparency
        {
            get
            {
                return transparent;
            }
        }

        public int GetFrameWidth()
        {
            return width;
        }

        public int GetFrameHeight()
        {
            return height;
        }

        public int GetAmountFrames()
        {
            return Frames.Count;
        }

        public int GetCountOfRepeat()
        {
            return countOfRepeat;
        }

        /// <summary>
        /// Needs a seekable stream. It rereads only the header and clears Frames, so frames must be
        /// read again afterwards.
        /// </summary>
        public void ResetGif()
        {
            inStream.Position = 0;

            ReadGif(inStream);
        }

        public void Close()
        {
            inStream.Close();
        }

        private bool Error()
        {
            return !(status == Status.Ok);
        }

        /// <summary>
        /// Consumes blocks until one image is decoded or the trailer is reached; extensions met on
        /// the way set state for that image. End of stream reads as -1, which falls to default and
        /// ends the loop with FormatError.
        /// </summary>
        public void ReadOneFrame()
        {
            while (!Error())
            {
                int code = ReadByte();

                switch (code)
                {
                    case BLOCK_START:
                        ReadImage();
                        return;
                    case EXTENSION_INTRODUCER:
                        switch (ReadByte())
                        {
                            case GRAPHIC_CONTROL_LABEL:
                                ReadGraphicControlExtension();
                                break;
                            default:
                                Skip(); // don't care
                                break;
                        }
                        break;
                    case TRAILER: // GIF89a, indicates end of image data, though constants here should be byte constants...
                        IsAllFramesRead = true;
                        return;
                    // Zero bytes between blocks are skipped.
                    case 0x00:
                        break;
                    default:
                        status = Status.FormatError;
                        break;
                }
            }
        }

        /// <summary>
        /// Same block loop as ReadOneFrame, but it continues until the trailer or an error, so
        /// every remaining image is added to Frames.
        /// </summary>
        public void ReadFrames()
        {
            while (!Error())
            {
                int code = ReadByte();

                switch (code)
                {
                    case BLOCK_START:
                        ReadImage();
                        break;
                    case EXTENSION_INTRODUCER:
                        switch (ReadByte())
                        {
                            case GRAPHIC_CONTROL_LABEL:
                                ReadGraphicControlExtension();
                                break;
                            default:
                                Skip(); // don't care
                                break;
                        }
                        break;
                    case TRAILER: // GIF89a, indicates end of image data
                        IsAllFramesRead = true;
                        return;
                    case 0x00:
                        break;
                    default:
                        status = Status.FormatError;
                        break;
                }
            }
        }

        #region Pixels

        /// <summary>
        /// Draws current decoded frame to image and releases resources used for it.
        /// </summary>
        private void SetUpPixels()
        {
            // Fill in starting image contents based on last image's dispose code
            if (lastDisposeMethod > 1)
            {
                // Fill with background color?
                int c = (transparent) ? 0 : lastBackgroundColor;

                // Clears only the previous frame's rectangle, clipped to the canvas. The current
                // frame's transparency flag decides between 0 and the last background color.
                for (int i = 0; i < lih; i++)
                {
                    int n = i;
                    n = n + liy;

                    if (n >= height)
                    {
                        continue;
                    }

                    // Canvas rows are flipped so the data is bottom-up: with height 10, source row
                    // 2 lands in canvas row 7.
                    int j = height - n - 1;
                    // This local ix hides the field only inside this loop; the copy loop below
                    // uses the field.
                    int ix = j * width + lix;
                    int ixe = j * width + System.Math.Min(lix + liw, width);
                    while (ix < ixe)
                    {
                        image[ix++] = c;
                    }
                }
            }

            // Interlaced rows arrive in four passes: rows 0,8,16..., then 4,12..., then 2,6...,
            // then 1,3...; pi holds the destination row for source row i.
            int interlacePass = 1;
            int ipass = 8;
            int pi = 0;

            // Decode pixels for this image into the global pixels array
            for (int i = 0; i < ih; i++)
            {
                int slot = i;

                if (interlace)
                {
                    if (pi >= ih)
                    {
                        interlacePass++;
                        switch (interlacePass)
                        {
                            case 2:
                                pi = 4;
                                break;
                            case 3:
                                pi = 2;
                                ipass = 4;
                                break;
                            case 4:
                                pi = 1;
                                ipass = 2;
                                break;
                        }
                    }

                    slot = pi;

                    pi += ipass;
                }

                slot += iy;

                if (slot >= height)
                {
                    continue;
                }

                // The source index restarts at i*iw on every row, so clipping at the right edge
                // causes no drift.
                int pixIndex = i * iw;
                int topYIndexInImage = (height - slot - 1);
                int leftX = topYIndexInImage * width + ix;

                for (int rightX = topYIndexInImage * width + System.Math.Min(ix + iw, width); leftX < rightX; leftX++)
                {
                    int c = activeColorTable[pixels[pixIndex++] & 255];

                    // Index 0 marks transparent. ReadImage forces the transparent entry to 0, so
                    // those pixels keep the canvas contents. Colors read from the file carry alpha
                    // 0xff, so only that entry and unfilled table slots are 0.
                    if (c != 0)
                    {
                        image[leftX] = c;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Reads only the header and global table; frames come from ReadOneFrame or ReadFrames
        /// afterwards. Any header failure is reported as FormatError.
        /// </summary>
        public Status ReadGif(Stream stream)
        {
            Init();
            if (stream != null)
            {
                inStream = stream;
                ReadHeader();

                if (Error())
                {
                    status = Status.FormatError;
                }
            }
            else
            {
                status = Status.Error;
            }

            return status;
        }

        /// <summary>
        /// Returns -1 at end of stream, per Stream.ReadByte, and 0 with FormatError on IOException.
        /// </summary>
        private int ReadByte()
        {
            int curByte = 0;
            try
            {
                curByte = inStream.ReadByte();
            }
            catch (IOException)
            {
                status = Status.FormatError;
            }
            return curByte;
        }

        /// <summary>
        /// pixels, prefix, suffix, pixelStack and bimage survive this reset and are reused.
        /// </summary>
        private void Init()
        {
            status = Status.Ok;
            Frames.Clear();
            IsAllFramesRead = false;
            image = null; // a new read starts on an empty image, not on the last read's last frame

            globalColorTable = null;
            localColorTable = null;
        }

        private void ReadHeader()
        {
            string id = "";

            for (int i = 0; i < 6; i++)
            {
                id += (char)ReadByte();
            }

            // Only the signature is checked; the three version characters are ignored.
            if (!id.StartsWith("GIF"))
            {
                status = Status.FormatError;
                return;
            }

            ReadLogicalScreenDescriptor();

            if (globalColorTableFlag && !Error())
            {
                globalColorTable = ReadTableColorGif(globalColorTableSize);
                // The table always has 256 entries, so any background index byte is in range.
                if (!Error())
                    backgroundColor = globalColorTable[backgroundColorIndex];
            }

            imageDataOffset = inStream.Position;
        }

        private void ReadImage()
        {
            // image position
            ix = ReadShort();
            iy = ReadShort();

            //image bounds

            iw = ReadShort();
            ih = ReadShort();

            // Products are widened to long so oversized sizes are rejected instead of wrapping:
            // 65535*65535*4 is about 17 billion, far over int.MaxValue. ReadShort at end of stream
            // can give -1, which the negative checks catch.
            if (ix < 0 || iy < 0 || iw < 0 || ih < 0 || width < 0 || height < 0
                || (long)iw * ih > int.MaxValue
                || (long)width * height * 4 > int.MaxValue)
            {
                status = Status.FormatError;
                return;
            }

            int packed = ReadByte();

            // 0 - local color table flag
            localColorTableFlag = ((packed & 0x80) != 0);

            // 1 - interlace flag
            interlace = ((packed & 0x40) != 0);

            // 2-3 - sorted flag
            // 4-5 - reserved
            // 6-8 - size of color table

            localColorTableSize = 2 << (packed & 7);

            // Table size is 2 << n: n=0 gives 2 colors, n=7 gives 256.
            if (localColorTableFlag)
            {
                localColorTable = ReadTableColorGif(localColorTableSize);
                activeColorTable = localColorTable;
            }
            else
            {
                activeColorTable = globalColorTable;
                // The transparent index comes from the latest Graphic Control Extension and stays
                // in effect until another one is read.
                if (backgroundColorIndex == _transparentColorIndex)
                {
                    backgroundColor = 0;
                }
            }

            // The transparent entry is zeroed for this frame only and restored after compositing,
            // because a global table serves later frames too.
            int save = 0;
            if (transparent && activeColorTable != null)
            {
                save = activeColorTable[_transparentColorIndex];
                activeColorTable[_transparentColorIndex] = 0; // set transparent color if specified
            }

            if (activeColorTable == null)
            {
                status = Status.FormatError;
            }

            if (Error())
            {
                return;
            }

            ParseImage();

            // Consumes the remaining sub-blocks through the zero-length terminator, so the next
            // read starts at a block label.
            Skip(); // useless data

            if (Error())
            {
                return;
            }

            // IMAGE
            if (image == null)
            {
                // The canvas persists across all frames of one read; Init clears it.
                image = new int[width * height];
            }


            if (bimage == null)
            {
                // Allocated once and reused; each frame gets its own copy below.
                bimage = new byte[width * height * 4];
            }

            SetUpPixels();

            // BlockCopy copies raw int memory. Each int is 0xAABBGGRR, so on little-endian
            // machines the bytes come out R,G,B,A.
            System.Buffer.BlockCopy(image, 0, bimage, 0, bimage.Length);

            // A fresh array per frame, because the next frame overwrites bimage.
            byte[] newImage = new byte[bimage.Length];
            System.Array.Copy(bimage, newImage, bimage.Length);

            Frames.Add(new RBGifFrame(newImage, delay));
            // Reset decoding buffer
            if (transparent)
            {
                activeColorTable[_transparentColorIndex] = save; // recover color at index 
            }

            // Must run after compositing: it records this frame's rectangle and dispose method for
            // the next SetUpPixels.
            ResetFrame();
        }

        private void ParseImage()
        {
            // initialize GIF data stream decoder.
            int npix = iw * ih;
            // LZW decode of iw*ih color indices into pixels. Codes are taken LSB first from data
            // sub-blocks.
            int available, clear, code_mask, code_size, data_size, end_of_information, in_code, old_code, bits, code, count, i, datum, first, top, bi, pi;

            if ((pixels == null) || (pixels.Length < npix))
            {
                pixels = new byte[npix]; // allocate new pixel array
            }

            if (prefix == null)
            {
                // 4096 entries cover every 12-bit LZW code.
                prefix = new short[MAX_STACK_SIZE];
            }

            if (suffix == null)
            {
                suffix = new byte[MAX_STACK_SIZE];
            }

            if (pixelStack == null)
            {
                pixelStack = new byte[MAX_STACK_SIZE + 1];
            }

            // Initialize GIF data stream decoder.
            data_size = ReadByte();

            // With data_size 8: clear is 256, end is 257, the first free code is 258, and codes
            // start at 9 bits with mask 511.
            clear = 1 << data_size;
            end_of_information = clear + 1;
            available = clear + 2;
            old_code = NULL_CODE;
            code_size = data_size + 1;
            code_mask = (1 << code_size) - 1;
            for (code = 0; code < clear; code++)
            {
                prefix[code] = 0;
                suffix[code] = (byte)code;
            }

            // Decode GIF pixel stream.
            datum = bits = count = first = top = pi = bi = 0;

            i = 0;
            while (i < npix)
            {
                // A new code is read only after the previous string's bytes have all been popped.
                if (top == 0)
                {
                    if (bits < code_size)
                    {
                        //Load bytes until there are enough bits for a code.
                        if (count == 0)
                        {
                            // Read a new data block.
                            count = ReadBlock();
                            // A zero-length terminator or a failed read ends decoding; leftover
                            // pixels are zeroed below.
                            if (count <= 0)
                            {
                                break;
                            }
                            bi = 0;
                        }
                        datum += (((int)block[bi]) & 0xff) << bits;
                        bits += 8;
                        bi++;
                        count--;
                        continue;
                    }

                    // Get the next code.
                    code = datum & code_mask;
                    datum >>= code_size;
                    bits -= code_size;

                    // Interpret the code
                    if ((code > available) || (code == end_of_information))
                    {
                        // A code beyond the next free slot cannot be valid.
                        break;
                    }
                    if (code == clear)
                    {
                        // Reset decoder.
                        code_size = data_size + 1;
                        code_mask = (1 << code_size) - 1;
                        available = clear + 2;
                        old_code = NULL_CODE;
                        continue;
                    }
                    if (old_code == NULL_CODE)
                    {
                        pixelStack[top++] = suffix[code];
                        old_code = code;
                        first = code;
                        continue;
                    }
                    in_code = code;
                    // This code is not in the table yet: its string is the previous string plus
                    // that string's first byte.
                    if (code == available)
                    {
                        pixelStack[top++] = (byte)first;
                        code = old_code;
                    }
                    // Codes at or below clear are literals. Higher codes are unwound down to one,
                    // pushing bytes in reverse order.
                    while (code > clear)
                    {
                        pixelStack[top++] = suffix[code];
                        code = prefix[code];
                    }
                    first = ((int)suffix[code]) & 0xff;
                    // Table full: decoding stops and the remaining pixels become index 0.
                    if (available >= MAX_STACK_SIZE)
                    {
                        break;
                    }
                    pixelStack[top++] = (byte)first;
                    prefix[available] = (short)old_code;
                    suffix[available] = (byte)first;
                    available++;
                    // Widens codes when the next free code reaches a power of two, up to 12 bits.
                    // At available 512 with mask 511, code_size becomes 10 and mask becomes 1023.
                    if (((available & code_mask) == 0) && (available < MAX_STACK_SIZE))
                    {
                        code_size++;
                        code_mask += available;
                    }
                    old_code = in_code;
                }

                // Pop a pixel off the pixel stack.
                top--;
                pixels[pi++] = pixelStack[top];
                i++;
            }


            // Pixels the stream did not supply become index 0.
            for (i = pi; i < npix; i++)
            {
                pixels[i] = 0; // clear missing pixels
            }
        }

        /// <summary>
        /// Reads next variable length block from input.
        /// </summary>
        /// <returns>
        /// The number of bytes stored in "buffer"
        /// </returns>
        private int ReadBlock()
        {
            // Returns 0 for the terminator and also at end of stream, where the length byte reads
            // as -1.
            blockSize = ReadByte();
            int n = 0;
            if (blockSize > 0)
            {
                try
                {
                    int count;
                    // Stream.Read may return fewer bytes than asked, so this loops until the block
                    // is full or input ends.
                    while (n < blockSize)
                    {
                        count = inStream.Read(block, n, blockSize - n);
                        if (count <= 0)
                        {
                            break;
                        }

                        n += count;
                    }

                }
                catch (IOException)
                {
                }

                // A short block sets FormatError but still returns the bytes obtained.
                if (n < blockSize)
                {
                    status = Status.FormatError;
                }
            }

            return n;
        }

        /// <summary>
        /// Reads color table as 256 RGB integer values.
        /// </summary>
        /// <param name="ncolors"></param>
        /// <returns></returns>
        private int[] ReadTableColorGif(int ncolors)
        {
            int nbytes = 3 * ncolors;
            int[] tab = null;

            byte[] c = new byte[nbytes];

            int n = 0;

            try
            {
                n = inStream.Read(c, 0, c.Length);
            }
            catch (IOException)
            {
            }

            // Fewer than 3*ncolors bytes from this single Read returns null with FormatError.
            if (n < nbytes)
            {
                status = Status.FormatError;
            }
            else
            {
                // Always 256 entries, so any index byte is in range. Slots past ncolors stay 0 and
                // act as transparent in SetUpPixels.
                tab = new int[256]; // max size to avoid bounds checks

                int i = 0, j = 0;

                while (i < ncolors)
                {
                    uint r = ((uint)c[j++]);
                    uint g = (uint)c[j++] & 0xff;
                    uint b = (uint)c[j++] & 0xff;
                    // Packs alpha, blue, green, red from high to low byte: r=0x12, g=0x34, b=0x56
                    // gives 0xFF563412.
                    tab[i++] = (int)(0xff000000 | (uint)(b << 16) | (uint)(g << 8) | r);
                }
            }

            return tab;
        }

        /// <summary>
        /// Reads Graphics Control Extension values
        /// Extension Block that Designed to be associated with an image,
        /// and it should be the first extension in an image block but immediately before the Image Descriptor.
        /// </summary>
        private void ReadGraphicControlExtension()
        {
            // Block size byte, not checked.
            ReadByte();
            int packed = ReadByte();
            // Disposal method is bits 2-4. A value above 1 makes the next frame clear this frame's
            // rectangle first.
            disposeMethod = (packed & 0x1C) >> 2;
            // These values are not reset per frame, so they apply to every later image until
            // another extension replaces them.
            transparent = ((packed & 1) != 0);

            // Hundredths of a second to seconds.
            delay = ReadShort() / 100f;

            _transparentColorIndex = ReadByte();
            ReadByte(); // block terminator
        }

        /// <summary>
        /// Reads Logical Screen Descriptor: full image size,
        /// global color table flag and size, and background color index.
        /// </summary>
        private void ReadLogicalScreenDescriptor()
        {
            // logical screen size
            width = ReadShort();
            height = ReadShort();

            int packed = ReadByte();

            // 1 - global color table flag
            globalColorTableFlag = ((packed & 0x80) != 0);

            // 6-8 - size of global color table
            globalColorTableSize = 2 << (packed & 7);

            backgroundColorIndex = ReadByte();

            ReadByte(); // pixel aspect ratio
        }

        /// <summary>
        /// Reads the Netscape 2.0 application extension (looping description)
        /// and stores its repeat count.
        /// </summary>
        private void ReadNetscapeExtension()
        {
            // Sub-block id 1 carries the repeat count as a little-endian 16-bit value. Other
            // sub-blocks are read and ignored until the terminator.
            do
            {
                ReadBlock();
                if (block[0] == 1)
                {
                    int b1 = ((int)block[1]) & 0xff;
                    int b2 = ((int)block[2]) & 0xff;
                    countOfRepeat = (b2 << 8) | b1;
                }
            } while ((blockSize > 0) && !Error());
        }

        /// <summary>
        /// C# evaluates the left operand first, so the low byte is read before the high one.
        /// </summary>
        private int ReadShort()
        {
            // read 16-bit value, LSB first
            return ReadByte() | (ReadByte() << 8);
        }

        /// <summary>
        /// Resets frame state for reading next image.
        /// </summary>
        private void ResetFrame()
        {
            // Snapshot that SetUpPixels uses when composing the next frame. The local table is
            // dropped so a frame without one falls back to the global table.
            lastDisposeMethod = disposeMethod;
            lix = ix;
            liy = iy;
            liw = iw;
            lih = ih;
            lastBackgroundColor = backgroundColor;
            localColorTable = null;
        }

        /// <summary>
        /// Skips variable length blocks up to and including
        /// next zero length block.
        /// </summary>
        private void Skip()
        {
            // Stops on the zero-length terminator, at end of stream (length -1), or on error.
            do
            {
                ReadBlock();
            } while ((blockSize > 0) && !Error());
        }

        #region Constants

        private const int GRAPHIC_CONTROL_LABEL = 0xF9;

        /// <summary>
        /// File Trailer: GIF Terminator
        /// </summary>
        private const int TRAILER = 0x3b;
        /// <summary>
        /// Image Descriptor: Beginning of image
        /// </summary>
        private const int BLOCK_START = 0x2c;
        /// <summary>
        /// Extension Introducer: GIF Extension Block
        /// </summary>
        private const int EXTENSION_INTRODUCER = 0x21;

        /// <summary>
        /// stands for NULL, if there is
        /// no such codes in decoding stream
        /// </summary>
        private const int NULL_CODE = -1;

        #endregion
    }

}
