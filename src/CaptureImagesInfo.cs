/*
 * Stores camera snapshot images under `TerminalInformation.PhotoPath` and serves them back to
 * requesting clients. Both the save and download paths read the same request header: byte 0 is a
 * request type, bytes 1–3 are a three-digit ASCII length, and the path of that length follows. The
 * path is checked by `IsPathInPhotoFolder` before use. `GetImageByte` builds the reply as type,
 * padded path length, path, file bytes, then a `<Data_EOF>` marker. `GetImageByImagePath` loads a
 * local image or asks the server to download it first, then reloads it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Util;
using RALNONO_Parking.Model;
using RALNONO_Parking.BLL;
using RALNONO_Parking.Commons;
using System.Drawing;
namespace ObviTix
{
    public class CaptureImagesInfo
    {
        #region 服务端接收视频主机参数
        /// <summary>
        /// Expects `obj_data` to be a `byte[]` because it arrives as an untyped thread or callback
        /// argument; any parse, cast or IO failure is only logged.
        /// </summary>
        public void Save_Image(object obj_data)
        {
            try
            {
                byte[] data = (byte[])obj_data;
                // Bytes 1–3 hold the path length as decimal text, so "025" means a 25-byte path
                // starting at byte 4; `int.Parse` throws on non-digit text and the catch logs it.
                int datalength = int.Parse(System.Text.Encoding.UTF8.GetString(data, 1, 3));
                string imagepath = System.Text.Encoding.UTF8.GetString(data, 4, datalength);
                string FilePath = imagepath.Trim('\0');
                // Rejects relative paths with a drive colon or a dot-only segment, so nothing is
                // written for them.
                if (!IsPathInPhotoFolder(FilePath))
                {
                    LogFile.WriteLogMessage("图片路径无效，路径：" + FilePath);
                    return;
                }
                string FilePathName = TerminalInformation.PhotoPath + FilePath;
                // An image already on disk is never overwritten; the call returns without reading
                // the payload.
                if (System.IO.File.Exists(FilePathName))
                {
                    LogFile.WriteLogMessage("已经存在此图片，路径：" + FilePathName);
                    return;
                }

                string filePath = Path.GetDirectoryName(FilePathName);
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }


                // The payload is everything after the 4-byte header and the path, e.g. 1000 bytes
                // total with a 25-byte path leaves 971 payload bytes.
                byte[] resultdata = new byte[data.Length - 4 - datalength];
                for (int i = 0; i < resultdata.Length; i++)
                {
                    resultdata[i] = (byte)(data[4 + datalength + i]);
                }

                using (FileStream fs = new FileStream(FilePathName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    // Drops the last 10 payload bytes, the length of the ten-character
                    // `<Data_EOF>` marker that `GetImageByte` appends; a payload shorter than 10
                    // bytes makes `Write` throw.
                    fs.Write(resultdata, 0, resultdata.Length - 10);
                }
                LogFile.WriteLogMessage("保存抓拍图片成功，路径：" + FilePathName);

            }
            catch (Exception ex)
            {
                LogFile.WriteLogMessage("保存抓拍图片失败," + ex.ToString());
            }
        }
        #endregion

        #region 服务端处理客户端下载图片

        /// <summary>
        /// Uses the same header layout as `Save_Image`, but errors here are not caught, so a
        /// malformed header throws to the caller.
        /// </summary>
        public List<byte> ServiceProcessClientDownLoadImage(byte[] data)
        {

            List<byte> p_List = new List<byte>();

            string RequestType = data[0].ToString();
            int datalength = int.Parse(System.Text.Encoding.UTF8.GetString(data, 1, 3));
            string imagepath = System.Text.Encoding.UTF8.GetString(data, 4, datalength);
            string FilePath = imagepath.Trim('\0');
            if (!IsPathInPhotoFolder(FilePath))
            {
                // An empty list means either a rejected path or, below, a missing file.
                return p_List;
            }
            string FilePathName = TerminalInformation.PhotoPath + FilePath;
            if (System.IO.File.Exists(FilePathName))
            {
                // Passes the relative path, not the full one, so the reply echoes the path exactly
                // as the client sent it after trimming.
                p_List = GetImageByte(RequestType, FilePath);
            }

            return p_List;
        }

        /// <summary>
        /// Returns false for null, for any ':' anywhere, and for any '\\' or '/' segment of two or
        /// more characters made only of dots and spaces, such as ".." or ". ."; a single "."
        /// segment passes.
        /// </summary>
        private static bool IsPathInPhotoFolder(string relativePath)
        {
            if (relativePath == null || relativePath.IndexOf(':') >= 0)
                return false;
            foreach (string part in relativePath.Split('\\', '/'))
            {
                string p = part.Trim();
                if (p.Length >= 2 && p.Trim('.', ' ').Length == 0)
                    return false;
            }
            return true;
        }

        #endregion
        #region 将要发送的内容转为List<byte>
        /// <summary>
        /// Prefixes the text with a decimal count of payload bytes plus the digits of that count,
        /// e.g. "abc" has 3 bytes and the digit "3" adds 1, giving "4abc".
        /// </summary>
        private List<byte> returnList(string strSendInfo)
        {
            List<byte> p_List = new List<byte>();
            byte[] sendBytes = System.Text.Encoding.UTF8.GetBytes(strSendInfo);
            string length = sendBytes.Length.ToString();
            byte[] btLength = System.Text.Encoding.UTF8.GetBytes(length);
            int iLength = btLength.Length + sendBytes.Length;
            string SendInfo = iLength + strSendInfo;
            byte[] resultdata = System.Text.Encoding.UTF8.GetBytes(SendInfo);
            for (int i = 0; i < resultdata.Length; i++)
            {
                p_List.Add(resultdata[i]);
            }
            return p_List;
        }
        #endregion

        #region 获得请求图片转换为　List<byte>
        /// <param name="RequestType">请求类型</param>
        public List<byte> GetImageByte(string RequestType, string FilePathName)
        {
            // Builds the reply in order: one request-type byte, three ASCII length digits, the
            // path bytes, the image bytes if present, then the end marker.
            List<byte> p_list = new List<byte>();
            try
            {
                p_list.Add(byte.Parse(RequestType));

                byte[] btImagepath = System.Text.Encoding.UTF8.GetBytes(FilePathName);
                // The length is decimal and padded to three digits, e.g. 25 becomes "025",
                // matching what the receiver parses from bytes 1–3.
                string FilePathNameLength = btImagepath.Length.ToString().PadLeft(3, '0');
                byte[] btImagepathLength = System.Text.Encoding.UTF8.GetBytes(FilePathNameLength);
                for (int i = 0; i < btImagepathLength.Length; i++)
                {
                    p_list.Add(btImagepathLength[i]);
                }
                for (int i = 0; i < btImagepath.Length; i++)
                {
                    p_list.Add(btImagepath[i]);
                }

                string filepath = TerminalInformation.PhotoPath + FilePathName;
                // When the check fails or the file is missing, the reply still has the header and
                // marker but no image bytes between them.
                if (IsPathInPhotoFolder(FilePathName) && File.Exists(filepath))
                {
                    FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    fs.Seek(0, SeekOrigin.Begin);             //把Position移到0
                    byte[] imagebyte = new byte[fs.Length];      // fs.Length为图片的字节数
                    // A single `Read` call fills the buffer; the returned count is not checked.
                    fs.Read(imagebyte, 0, imagebyte.Length);
                    fs.Close();
                    fs.Dispose();
                    for (int i = 0; i < imagebyte.Length; i++)
                    {
                        p_list.Add(imagebyte[i]);
                    }
                }
                string dataEnd = "<Data_EOF>";
                byte[] btDataEnd = System.Text.Encoding.UTF8.GetBytes(dataEnd);
                for (int i = 0; i < btDataEnd.Length; i++)
                {
                    p_list.Add(btDataEnd[i]);
                }
            }
            catch (Exception ex)
            {
                // On an exception the partly built list is still returned, so the caller may get a
                // reply with no end marker.
                LogFile.WriteLogMessage("发送图片转换失败," + ex.ToString());
            }
            return p_list;
        }


        #endregion


        /// <summary>
        /// 根据图片路径获得指定图片
        /// </summary>
        public static Image GetImageByImagePath(string imagePath)
        {
            // Returns null when the file is absent and the download fails, or when it still cannot
            // be found after downloading.
            Image img = null;

            string filePathName = TerminalInformation.PhotoPath + imagePath;

            LogFile.WriteLogMessage("匹配图片路径" + filePathName);

            if (!String.IsNullOrEmpty(filePathName))
            {
                if (System.IO.File.Exists(filePathName))
                {
                    img = ImageInfo.GetImage(filePathName);

                    LogFile.WriteLogMessage("本地存在匹配图片路径" + filePathName);

                }
                else
                {
                    LogFile.WriteLogMessage("本地不存在匹配图片，到服务器下载" + filePathName);

                    //下载图片
                    Send_ServiceMessage send = new Send_ServiceMessage();
                    LogFile.WriteLogMessage("本地不存在匹配图片，下载路径" + imagePath);
                    // Download success alone is not trusted; the file's existence is checked again
                    // before loading.
                    if (send.DownLoad_Image(imagePath))
                    {
                        LogFile.WriteLogMessage("本地不存在匹配图片，下载成功" + filePathName);

                        if (System.IO.File.Exists(filePathName))
                            img = ImageInfo.GetImage(filePathName);
                    }
                }
            }

            return img;
        }

    }
}
