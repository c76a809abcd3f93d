/*
 * Maps a fixed 8192-byte file in the temp directory so several processes can share it. The
 * constructor prepares the file and the view, and Read copies bytes out of the view.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace RALNONO_Parking.Commons.ShareMem
{
    /// <summary>
    /// 共享内存：映射到临时目录下的文件（Mono 不支持命名映射），供多个进程读写
    /// </summary>
    public class ShareMem
    {
        /// <summary>
        /// 共享内存大小（字节）
        /// </summary>
        public const int MemSize = 8192;

        /// <summary>
        /// 映射文件路径
        /// </summary>
        public static readonly string MapFilePath = Path.Combine(Path.GetTempPath(), "RALNONO_ShareMem.dat");

        private readonly MemoryMappedFile mmf;
        private readonly MemoryMappedViewAccessor accessor;

        public ShareMem()
        {
            FileStream fs = new FileStream(MapFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            // A new or shorter file is extended so that the whole mapping is backed by the file.
            if (fs.Length < MemSize)
                fs.SetLength(MemSize);
            mmf = MemoryMappedFile.CreateFromFile(fs, null, MemSize, MemoryMappedFileAccess.ReadWrite, HandleInheritability.None, false);
            accessor = mmf.CreateViewAccessor(0, MemSize);
        }

        /// <summary>
        /// 从共享内存 lngAddr 处读取 lngSize 个字节到 bytData
        /// </summary>
        public void Read(ref byte[] bytData, int lngAddr, int lngSize)
        {
            // lngAddr + lngSize must not exceed MemSize, and bytData must hold at least lngSize
            // bytes; otherwise the accessor throws.
            accessor.ReadArray(lngAddr, bytData, 0, lngSize);
        }
    }
}
