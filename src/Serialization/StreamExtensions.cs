/*
 * Copies data between streams, files and in-memory buffers, in sync and async forms, optionally
 * capped at a length and reporting progress through IProcessFeedback. The byte-buffer and
 * memory-stream getters short-circuit when the source is already a MemoryStream and otherwise call
 * the copy loops defined here. The async loops overlap each write with the next read using two
 * pooled buffers of BYTES_READSIZE bytes. The file loaders retry once on IOException and return
 * null if both tries fail.
 */
using Velletra.Base.Collections;
using Velletra.Base.ProcessSys;
using Velletra.Base.Serialization;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Velletra.Base.Serialization
{
public static class StreamExtensions
{
	/// <summary>
	/// Chunk size of 64 KiB, used by every copy and skip loop here.
	/// </summary>
	public const int BYTES_READSIZE = 1024 * 64;

    /// <summary>
    /// Gets the underlying byte-buffer for a stream, or if it is not a byte-stream: a copy of the byte-buffer representing the length.
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="length"></param>
    /// <returns></returns>
    public static byte[] GetStreamByteBuffer(this Stream stream, long length)
    {
        // A MemoryStream yields its whole contents, whatever its position and whatever length is
        // passed.
        if (stream is MemoryStream ms) return ms.ToArray();
        
        // Otherwise reads until length bytes arrive or the source ends; if it ends early the rest
        // of buf stays zero, so length 10 with 6 bytes available gives 6 data bytes then 4 zeros.
        var buf = new byte[length];
        int bytesRead = 0;
        while (bytesRead < length)
        {
            int bytesToRead = (int)(length - bytesRead);
            int read = stream.Read(buf, bytesRead, bytesToRead);
            if (read == 0)
                break;
            bytesRead += read;
        }
        
        return buf;
    }
    
    
    public static async Task<MemoryStream> GetStreamAsMemoryStreamAsync(this Stream stream, IProcessFeedback pf)
    {
        // The same MemoryStream instance comes back without being rewound, whereas a copied stream
        // is rewound to 0 before it is returned.
        if (stream is MemoryStream ms) return ms;

        var memStream = new MemoryStream();
        await StreamToStreamAsync(stream, memStream, pf);
        memStream.Seek(0, SeekOrigin.Begin);
        return memStream;
    }
    
    public static MemoryStream GetStreamAsMemoryStreamSyncOfLength(this Stream stream, long length, IProcessFeedback pf)
    {
        if (stream is MemoryStream ms) return ms;
        
        MemoryStream memStream;
        // A positive length presizes the buffer and caps the copy; zero or a negative length
        // copies until the source ends.
        if (length > 0)
        {
            memStream = new MemoryStream((int)length);
            stream.StreamToStreamSyncWithMaxLength(memStream, length);
        }
        else
        {
            memStream = new MemoryStream();
            stream.StreamToStreamSync(memStream);
        }

        memStream.Seek(0, SeekOrigin.Begin);
        return memStream;
    }
    
    public static async Task<MemoryStream> GetStreamAsMemoryStreamAsyncOfLength(this Stream stream, long length, IProcessFeedback pf)
    {
        if (stream is MemoryStream ms) return ms;
        
        MemoryStream memStream;
        if (length > 0)
        {
            memStream = new MemoryStream((int)length);
            await StreamToStreamAsyncWithMaxLength(stream, memStream, length, pf);
            memStream.Seek(0, SeekOrigin.Begin);
            return memStream;
        }
        else
        {
            memStream = new MemoryStream();
            await StreamToStreamAsync(stream, memStream, pf);
            memStream.Seek(0, SeekOrigin.Begin);
            return memStream;
        }
    }
    
    
    public static async Task<byte[]> GetStreamByteBufferAsync(this Stream stream, long expectLength, IProcessFeedback pf)
    {
        if (stream is MemoryStream ms) return ms.ToArray();
        
        MemoryStream memStream;
        if (expectLength > 0)
        {
            memStream = new MemoryStream((int)expectLength);
            await StreamToStreamAsyncWithMaxLength(stream, memStream, expectLength, pf);
        }
        else
        {
            memStream = new MemoryStream();
            await StreamToStreamAsync(stream, memStream, pf);
        }
        
        // ToArray holds only the bytes written; GetBuffer's internal array can be longer.
        return memStream.ToArray();
    }


    public static void StreamToStreamSync(this Stream fromStream, Stream writeStream)
    {
        // leaveOpen true keeps fromStream open when the reader is disposed; the encoding plays no
        // part in raw byte reads.
        using (var reader = new BinaryReader(fromStream, Encoding.UTF8, true))
        using (var buf = BufferPool.Shared.Get(BYTES_READSIZE))
        {
            int read;
            while ((read = reader.Read(buf.Buf, 0, BYTES_READSIZE)) > 0)
            {
                writeStream.Write(buf.Buf, 0, read);
            }
        }
    }
    
    public static void StreamToStreamSyncWithMaxLength(this Stream fromStream, Stream writeStream, long maxLength, IProcessFeedback pf = null)
    {
        long totalRead = 0;
        using (var reader = new BinaryReader(fromStream, Encoding.UTF8, true))
        using (var buf = BufferPool.Shared.Get(BYTES_READSIZE))
        {
            int read;
            while ((read = reader.Read(buf.Buf, 0, BYTES_READSIZE)) > 0)
            { 
                // Bytes past maxLength are read and dropped, and the loop keeps draining until the
                // source ends. Example: with maxLength 100000 and two 65536-byte chunks, it writes
                // 65536 then 34464, after which canRead is 0.
                var canRead = System.Math.Min(read, (int)(maxLength - totalRead));
                totalRead += canRead;
                writeStream.Write(buf.Buf, 0, canRead);
			
                pf?.Progress?.UpdateCurrentStep(totalRead, maxLength);
            }
        }
    }

    public static async Task StreamToFileAsync(this Stream stream, string filename, IProcessFeedback pf)
    {
        // FileMode.Create replaces any existing file, and the file is closed once the copy ends or
        // throws.
        using (var ofs = System.IO.File.Open(filename, FileMode.Create, FileAccess.Write))
        {
            await StreamToStreamAsync(stream, ofs, pf);
        }
    }

    public static async Task StreamToStreamAsync(this Stream fromStream, Stream writeStream, IProcessFeedback pf)
    {
        try
        {
            var bufSize = BYTES_READSIZE;
            // Two buffers let the write of one chunk run alongside the read of the next. WhenAll
            // makes both finish before a buffer is reused, and the two halves of the loop swap the
            // buffers' roles.
            using (var buf1 = BufferPool.Shared.Get(bufSize))
            using (var buf2 = BufferPool.Shared.Get(bufSize))
            {
                var totalRead = 0;
                var readAmt = await fromStream.ReadAsync(buf1.Buf, 0, bufSize);
                while (true)
                {
                    if (readAmt <= 0)
                        break;

                    totalRead += readAmt;
                    // The total length is unknown, so progress assumes one more buffer beyond what
                    // was read: after the first 65536 bytes it reports 65536 of 131072.
                    pf?.Progress?.UpdateCurrentStep(totalRead, totalRead + bufSize);

                    var writeTask = writeStream.WriteAsync(buf1.Buf, 0, readAmt);
                    var readTask = fromStream.ReadAsync(buf2.Buf, 0, bufSize);
                    await Task.WhenAll(writeTask, readTask);

                    readAmt = readTask.Result;
                    if (readAmt <= 0)
                        break;

                    totalRead += readAmt;
                    pf?.Progress?.UpdateCurrentStep(totalRead, totalRead + bufSize);

                    writeTask = writeStream.WriteAsync(buf2.Buf, 0, readAmt);
                    readTask = fromStream.ReadAsync(buf1.Buf, 0, bufSize);
                    await Task.WhenAll(writeTask, readTask);

                    readAmt = readTask.Result;
                }
            }
        }
        finally
        {
            // Runs on success and on failure, so progress ends marked complete either way.
            pf?.Progress?.UpdateCurrentStep(1f);
        }
    }
    
    public static async Task StreamToStreamAsyncWithMaxLength(this Stream fromStream, Stream writeStream, long maxLen, IProcessFeedback pf)
    {
        // total keeps the cap for progress reports, while maxLen counts down the bytes still
        // allowed.
        var total = maxLen;
        var bufSize = BYTES_READSIZE;
        using (var buf1 = BufferPool.Shared.Get(bufSize))
        using (var buf2 = BufferPool.Shared.Get(bufSize))
        {
            var readAmt = await fromStream.ReadAsync(buf1.Buf, 0, bufSize);
            if (readAmt > maxLen)
                readAmt = (int)maxLen;
			
            maxLen -= readAmt;
			
            while (true)
            {
                if (readAmt <= 0)
                    break;
                
                var writeTask = writeStream.WriteAsync(buf1.Buf, 0, readAmt);
                var readTask = fromStream.ReadAsync(buf2.Buf, 0, bufSize);
                await Task.WhenAll(writeTask, readTask);
                
                readAmt = readTask.Result; 
                // A source shorter than the cap ends the copy here, when a read returns 0.
                if (readAmt <= 0)
                    break;
                
                if (readAmt > maxLen)
                    readAmt = (int)maxLen;
                
                maxLen -= readAmt;
                
                pf?.Progress?.UpdateCurrentStep(total - maxLen, total);
                
                writeTask = writeStream.WriteAsync(buf2.Buf, 0, readAmt);
                readTask = fromStream.ReadAsync(buf1.Buf, 0, bufSize);
                await Task.WhenAll(writeTask, readTask);
                
                readAmt = readTask.Result;
                // Clamping to the remaining allowance ends the copy once the cap is met. With
                // maxLen 100000, chunks of 65536 and 34464 are written, then this read is clamped
                // to 0 and breaks the loop at the top without writing what it consumed.
                if (readAmt > maxLen)
                    readAmt = (int)maxLen;

                maxLen -= readAmt;
                
                pf?.Progress?.UpdateCurrentStep(total - maxLen, total);
            }
        }
    }

    /// <summary>
    /// Skips by reading and discarding in chunks. Zero or negative bytes does nothing, and an early
    /// end of stream stops it short.
    /// </summary>
    public static void AdvanceBy(this Stream stream, long bytes)
    {
        var bytesToAdvance = bytes;
            
        using (var buffer = BufferPool.Shared.Get(BYTES_READSIZE))
        {
            while (bytesToAdvance > 0)
            {
                int advanceThisTime = (int)(bytesToAdvance > BYTES_READSIZE ? BYTES_READSIZE : bytesToAdvance);
                var readBytes = stream.Read(buffer.Buf, 0, advanceThisTime);
                if (readBytes == 0)
                    return;

                bytesToAdvance -= readBytes;
            }
        }
    }

    public static string StreamToUTF8String(this Stream s)
    {
        // Reads from the current position to the end, and a leading byte order mark is honoured
        // and dropped. The reader is not disposed, so s stays open.
        var sr = new StreamReader(s, Encoding.UTF8);
        return sr.ReadToEnd();
    }

    public static MemoryStream FileToBytes(string filename)
    {
        // Two attempts: an IOException, which includes a missing file, is swallowed and the open
        // is tried again, and after the second failure the result is null. Other exceptions
        // propagate.
        for (int i = 0; i < 2; i++)
        {
            try
            {

                using (var inFile = File.OpenRead(filename))
                {
                    // Capacity is presized from the file length, and the stream is rewound so
                    // callers read from the start.
                    var readBytes = new MemoryStream((int)inFile.Length);
                    inFile.StreamToStreamSync(readBytes);
                    readBytes.Seek(0, SeekOrigin.Begin);
                    return readBytes;
                }
            }
            catch (IOException)
            {
            }
        }

        return null;
    }

    public static async Task<MemoryStream> FileToBytesAsync(string filename)
    {
        for (int i = 0; i < 2; i++)
        {
            try
            {
                using (var inFile = File.OpenRead(filename))
                {
                    var readBytes = new MemoryStream((int)inFile.Length);
                    // No feedback object is passed, so no progress is reported.
                    await inFile.StreamToStreamAsync(readBytes, null);
                    readBytes.Seek(0, SeekOrigin.Begin);
                    return readBytes;
                }
            }
            catch (IOException)
            {
            }
        }

        return null;
    }
}
}
