/*
 * Packs a set of files into one binary stream and unpacks them again into a folder. Writing puts
 * an archive signature and version first, then reads each file, runs the optional preprocessor,
 * compresses it and writes it through WriteLocalFileData. Reading checks the signature, then loops
 * over ReadLocalFileData and Decompress until the stream ends. The cloud variants put an
 * identifier and a UTC creation time in front of the same format, and ReadCloudMetadata consumes
 * them before extraction. Each FileInfo overload opens the file and forwards to the Stream
 * overload, and closeStream decides whether the reader or writer closes the stream at the end.
 */
using System;
using System.IO;
using System.Collections.Generic;

public static class BinaryArchive
{
    /// <summary>
    /// Written first in every archive; ExtractFiles throws on any other value.
    /// </summary>
    private const uint ARCH_SGN = 0x5241574C;
    /// <summary>
    /// Starts every file record; ReadLocalFileData throws on any other value, so a misaligned read
    /// is caught at the next record.
    /// </summary>
    private const uint LOCAL_FILE_SGN = 0x464C574C;

    /// <summary>
    /// Stored as its int value in each record (None 0, ZipStream 1, SevenZip 2), so reordering
    /// members changes how existing archives decode.
    /// </summary>
    public enum Compression : int
    {
        None,
        ZipStream,
        SevenZip
    }

    private struct LocalFileData
    {
        public BinaryArchive.Compression compression;
        public long   modTime;
        public string fileName;
        /// <summary>
        /// Size after the preprocessor and before compression; extraction only compares against it.
        /// </summary>
        public int    uncompressedSize;
        public byte[] compressedData;
    }

    public struct CloudMetadata
    {
        public byte[] uniqueId;
        public DateTime creationTime;
    }

    public static void ArchiveFilesForCloud(FileInfo[] files, FileInfo archive, Compression compression, byte[] uniqueIdentifier, Func<byte[], byte[]> filePreprocessor)
    {
        using(FileStream stream = archive.Open(FileMode.Create))
            ArchiveFilesForCloud(files, stream, true, compression, uniqueIdentifier, filePreprocessor);
    }

    /// <summary>
    /// Cloud header layout: int32 identifier length, the identifier bytes, then an int64 UTC file
    /// time; the regular archive follows directly.
    /// </summary>
    public static void ArchiveFilesForCloud(FileInfo[] files, Stream archiveStream, bool closeStream, Compression compression, byte[] uniqueIdentifier, Func<byte[], byte[]> filePreprocessor)
    {
        BinaryWriter binaryWriter = new BinaryWriter(archiveStream);
        binaryWriter.Write(uniqueIdentifier.Length);
        binaryWriter.Write(uniqueIdentifier);
        binaryWriter.Write(DateTime.UtcNow.ToFileTimeUtc());
        // Pushes the header into the stream before ArchiveFiles wraps the same stream in a second
        // writer, so the header comes first.
        binaryWriter.Flush();
        ArchiveFiles(files, archiveStream, closeStream, compression, filePreprocessor);
    }

    public static void ArchiveFiles(FileInfo[] files, FileInfo archive, Compression compression, Func<byte[], byte[]> filePreprocessor)
    {
        using(FileStream stream = archive.Open(FileMode.Create))
            ArchiveFiles(files, stream, true, compression, filePreprocessor);
    }

    /// <summary>
    /// Layout: uint32 archive signature, int32 version, then one record per file with no count or
    /// terminator, so readers stop at end of stream.
    /// </summary>
    public static void ArchiveFiles(FileInfo[] files, Stream archiveStream, bool closeStream, Compression compression, Func<byte[], byte[]> filePreprocessor)
    {
        if(filePreprocessor == null)
            filePreprocessor = (byte[] b) => { return b; };

        BinaryWriter binaryWriter = new BinaryWriter(archiveStream);
        binaryWriter.Write(ARCH_SGN);
        // The version is read from the application settings with 0 passed as the fallback.
        binaryWriter.Write(LWApplication.GetInstance().Settings.GetInt("Common/Cloud/BinaryArchiveVersion", 0));

        foreach(FileInfo file in files)
        {
            LocalFileData localFileData = new LocalFileData();
            // Only the bare name is stored, so files from different folders are restored side by
            // side under one root, and equal names land on the same path.
            localFileData.fileName = file.Name;
            Log.LogInfo("Adding file \"{0}\" as \"{1}\"", file.FullName, localFileData.fileName);
            localFileData.compression = compression;
            localFileData.modTime = file.LastWriteTimeUtc.ToFileTimeUtc();

            byte[] fileContents;
            using(FileStream inputFile = file.OpenRead())
            {
                fileContents = new byte[(int)inputFile.Length];
                inputFile.Read(fileContents, 0, fileContents.Length);
            }

            // The preprocessor runs before compression and extraction applies no inverse, so
            // extracted files hold the preprocessed bytes.
            fileContents = filePreprocessor(fileContents);

            localFileData.uncompressedSize = fileContents.Length;

            localFileData.compressedData   = Compress(fileContents, compression);

            WriteLocalFileData(localFileData, binaryWriter);
        }

        binaryWriter.Flush();

        // Without closing, the stream stays usable by the caller; closing the writer also closes
        // the stream.
        if(closeStream)
            binaryWriter.Close();
    }

    /// <summary>
    /// Expects the stream at the start of a cloud archive and leaves it just after the timestamp,
    /// where the regular archive begins.
    /// </summary>
    public static CloudMetadata ReadCloudMetadata(Stream archiveStream, bool closeStream)
    {
        BinaryReader binaryReader = new BinaryReader(archiveStream);
        CloudMetadata result = new CloudMetadata();

        int idLength = binaryReader.ReadInt32();
        result.uniqueId = binaryReader.ReadBytes(idLength);
        long rawTime = binaryReader.ReadInt64();
        result.creationTime = DateTime.FromFileTimeUtc(rawTime);

        if(closeStream)
            binaryReader.Close();

        return result;
    }

    public static void ExtractFilesFromCloud(Stream archiveStream, bool closeStream, DirectoryInfo rootFolder, Func<FileInfo, bool> overwriteHandler, out CloudMetadata cloudMetadata, out FileInfo[] extractedFiles)
    {
        // extract file id first
        cloudMetadata = ReadCloudMetadata(archiveStream, false);

        // the rest is just the common archive format
        ExtractFiles(archiveStream, closeStream, rootFolder, overwriteHandler, out extractedFiles);
    }

    public static void ExtractFiles(FileInfo archive, DirectoryInfo rootFolder, Func<FileInfo, bool> overwriteHandler, out FileInfo[] extractedFiles)
    {
        using(FileStream stream = archive.OpenRead())
            ExtractFiles(stream, true, rootFolder, overwriteHandler, out extractedFiles);
    }

    /// <summary>
    /// Returns the FileInfo of each file written, in archive order; skipped files are left out.
    /// </summary>
    public static void ExtractFiles(Stream archiveStream, bool closeStream, DirectoryInfo rootFolder, Func<FileInfo, bool> overwriteHandler, out FileInfo[] extractedFiles)
    {
        List<FileInfo> files = new List<FileInfo>();

        if(!rootFolder.Exists)
            rootFolder.Create();

        BinaryReader binaryReader = new BinaryReader(archiveStream);
        uint sgn = binaryReader.ReadUInt32();
        
        if(sgn != ARCH_SGN)
            throw new Exception(string.Format("Not a valid binary archive: invalid archive signature: 0x{0:x}", sgn));

        int archVersion = binaryReader.ReadInt32();

        string rootPath = Path.GetFullPath(rootFolder.FullName);
        // The trailing separator stops the prefix check below from matching a sibling folder: for
        // root /data, /data2/x.txt does not start with /data/.
        if(!rootPath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !rootPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            rootPath += Path.DirectorySeparatorChar;

        try
        {
            // No file count is stored, so the loop runs until a read hits the end of the stream
            // and throws EndOfStreamException, caught below.
            while(true)
            {
                LocalFileData localFileData = ReadLocalFileData(binaryReader, archVersion);

                // GetFullPath resolves segments such as .., so a name like ../a.txt lands outside
                // the root and fails the prefix check.
                string filePath = Path.GetFullPath(Path.Combine(rootPath, localFileData.fileName));
                if(!filePath.StartsWith(rootPath, StringComparison.Ordinal))
                    throw new Exception(string.Format("Not a valid binary archive: invalid file name: \"{0}\"", localFileData.fileName));

                FileInfo file = new FileInfo(filePath);
                // With no handler an existing file is always overwritten; a handler returning
                // false skips it, and since its record is already read the loop moves on.
                if(file.Exists)
                    if(overwriteHandler == null)
                        Log.LogInfo("Extracting local file \"{0}\" to \"{1}\" (overwriting existing file)", localFileData.fileName, file.FullName);
                    else if(overwriteHandler(file))
                        Log.LogInfo("Extracting local file \"{0}\" to \"{1}\" (overwriting existing file)", localFileData.fileName, file.FullName);
                    else
                    {
                        Log.LogInfo("Skipping local file \"{0}\" to \"{1}\" (overwrite skipped)", localFileData.fileName, file.FullName);
                        continue;
                    }
                else
                    Log.LogInfo("Extracting local file \"{0}\" to \"{1}\"", localFileData.fileName, file.FullName);

                byte[] uncompressedData = Decompress(localFileData.compressedData, localFileData.compression);
                // A mismatch is only logged; the data is still written.
                if(uncompressedData.Length != localFileData.uncompressedSize)
                    Log.LogWarning("Uncompressed size {0:D} doesn't match with stored value {1:D}", uncompressedData.Length, localFileData.uncompressedSize);

                using(FileStream outputFile = file.Open(FileMode.Create))
                    outputFile.Write(uncompressedData, 0, uncompressedData.Length);

                try
                {
                    file.LastWriteTimeUtc = DateTime.FromFileTimeUtc(localFileData.modTime);
                }
                catch(Exception)
                {
                    // timestamps on some platforms are different (e.g. there's no file system on iOS/Android via mono)
                    // just ignore those
                }

                files.Add(file);
            }
        }
        catch(EndOfStreamException)
        {
        }

        if(closeStream)
            binaryReader.Close();

        extractedFiles = files.ToArray();
    }

    /// <summary>
    /// The method string passed here must match the one Decompress uses for the same enum value.
    /// </summary>
    private static byte[] Compress(byte[] bytes, Compression compression)
    {
        switch(compression)
        {
            case Compression.None:
                return bytes;

            case Compression.SevenZip:
                return CompressionHelper.CompressBin("7Zip", bytes);

            case Compression.ZipStream:
                return CompressionHelper.CompressBin("ZipStream", bytes);

            default:
                throw new Exception(string.Format("Unsupported compression method: {0}", compression.ToString()));
        }
    }

    private static byte[] Decompress(byte[] bytes, Compression compression)
    {
        switch(compression)
        {
            case Compression.None:
                return bytes;

            case Compression.SevenZip:
                return CompressionHelper.DecompressBin("7Zip", bytes);

            case Compression.ZipStream:
                return CompressionHelper.DecompressBin("ZipStream", bytes);

            default:
                throw new Exception(string.Format("Unsupported compression method: {0}", compression.ToString()));
        }
    }

    /// <summary>
    /// Record layout: uint32 signature, int32 compression, int64 modification time, int32
    /// uncompressed size, int32 compressed size, int32 name length in chars, the chars, then the
    /// compressed bytes.
    /// </summary>
    private static void WriteLocalFileData(LocalFileData localFileData, BinaryWriter binaryWriter)
    {
        binaryWriter.Write(LOCAL_FILE_SGN);
        binaryWriter.Write((int)localFileData.compression);
        binaryWriter.Write(localFileData.modTime);
        binaryWriter.Write(localFileData.uncompressedSize);
        binaryWriter.Write(localFileData.compressedData.Length);
        char[] tmp = localFileData.fileName.ToCharArray();
        binaryWriter.Write(tmp.Length);
        // The chars go through the writer's encoding (UTF-8 by default) while the length counts
        // chars, and ReadChars decodes the same count with the same default.
        binaryWriter.Write(tmp);
        binaryWriter.Write(localFileData.compressedData, 0, localFileData.compressedData.Length);
    }

    private static LocalFileData ReadLocalFileData(BinaryReader binaryReader, int archVersion)
    {
        LocalFileData localFileData = new LocalFileData();
        uint sgn = binaryReader.ReadUInt32();

        if(sgn != LOCAL_FILE_SGN)
            throw new Exception(string.Format("Not a valid binary archive: invalid local file signature: 0x{0:x}", sgn));

        localFileData.compression = (Compression)binaryReader.ReadInt32();
        localFileData.modTime = binaryReader.ReadInt64();
        localFileData.uncompressedSize = binaryReader.ReadInt32();
        int compressedSize = binaryReader.ReadInt32();
        int strLength = binaryReader.ReadInt32();
        if(strLength < 0)
            throw new Exception(string.Format("Not a valid binary archive: invalid file name length: {0:D}", strLength));
        localFileData.fileName = new string(binaryReader.ReadChars(strLength));
        // ReadBytes returns a shorter array at end of stream instead of throwing, so the length
        // check catches a record cut off inside its data.
        localFileData.compressedData = binaryReader.ReadBytes(compressedSize);
        if(localFileData.compressedData.Length != compressedSize)
            throw new Exception(string.Format("Not a valid binary archive: truncated data for file \"{0}\"", localFileData.fileName));

        return localFileData;
    }
}
