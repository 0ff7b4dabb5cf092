/*
 * Writes an upload package as compressed XML into a file that is opened only on the first write.
 * The first write call opens the file, its write stream, a compression stream and an XmlWriter.
 * CopyTo, IsGZipHeader and Dispose close that chain first, so all compressed data has reached the
 * file before it is copied or checked. Delete removes the file only if this instance opened it.
 */
using System.IO;
using System.Threading;
using System.Xml;
using DalleZo.Core.Interfaces.IO;
using Ixritec.Sync.Client.Core.Logging;
using Ixritec.Sync.DataCommon.Compression;
using Ixritec.Sync.DataWriting.XmlWriting;

namespace Ixritec.Sync.Client.Core.Uploading
{
	public class UploadPackage : IUploadPackage
	{
		private readonly ICompressionStream compressionStream;
		private readonly IFolder folder;
		private readonly string uploadFileName;

		private Stream fileReaderStream;
		private IFile uploadFile;
		private Stream uploadStream;
		private XmlWriter xmlWriter;
		private Stream xmlWriterStream;

		public UploadPackage(IFolder folder, string fileName, ICompressionStream compressionStream)
		{
			this.folder = folder;
			uploadFileName = fileName;
			this.compressionStream = compressionStream;
		}

		public void WriteAttributeString(string name, string value)
		{
			InitializeXmlWriterIfNecessary();
			xmlWriter.WriteAttributeString(name, value);
		}

		public void WriteStartElement(string element)
		{
			InitializeXmlWriterIfNecessary();
			xmlWriter.WriteStartElement(element);
		}

		/// <summary>
		/// The name is not checked; XmlWriter closes the innermost open element.
		/// </summary>
		public void WriteEndElement(string element)
		{
			InitializeXmlWriterIfNecessary();
			xmlWriter.WriteEndElement();
		}

		public int Length
		{
			get
			{
				// Returns -1 whenever no writer is open, including after the chain is closed;
				// otherwise it returns the compressing stream's length.
				var length = -1;
				if (xmlWriterStream != null)
				{
					length = (int) xmlWriterStream.Length;
				}
				return length;
			}
		}

		public void Delete()
		{
			if (uploadFile != null)
			{
				uploadFile.DeleteAsync(CancellationToken.None).Wait();
			    ClientLogger.LogNotice("UploadPackage {0} removed.", uploadFileName);
            }
		}

		public void CopyTo(IFolder folder)
		{
			CloseXmlWriterIfNecessary();
			CloseFileReaderIfNecessary();
			if (uploadFile != null)
			{
				uploadFile.CopyAsync(folder, uploadFileName, false, CancellationToken.None).Wait();
			}
		}

		public void Dispose()
		{
			CloseXmlWriterIfNecessary();
			CloseFileReaderIfNecessary();
		}

		public bool IsGZipHeader()
		{
			var result = false;
			CloseXmlWriterIfNecessary();
			CloseFileReaderIfNecessary();
			if (uploadFile != null)
			{
				result = CompressionRepository.IsGZipHeader(uploadFile);
			}
			return result;
		}

		private void InitializeXmlWriterIfNecessary()
		{
			if (xmlWriter == null)
			{
                // An existing file with the same name is reused before a new one is created.
                uploadFile = folder.TryGetFileAsync(uploadFileName, CancellationToken.None).Result;
                if (uploadFile == null)
                {
                    uploadFile = folder.CreateFileAsync(uploadFileName, false, CancellationToken.None).Result;
                    ClientLogger.LogNotice("UploadPackage {0} created.", uploadFileName);
                }

                uploadStream = uploadFile.OpenStreamForWriteAsync(CancellationToken.None).Result;
				xmlWriterStream = compressionStream.GetStreamToCompress(uploadStream);
				// The XML goes into the compression stream, which writes into the file stream.
				xmlWriter = XmlWriter.Create(xmlWriterStream, new XmlWriterSettings
				{
					OmitXmlDeclaration = true,
					CheckCharacters = false,
					Indent = true
				});
			}
		}

		private void CloseXmlWriterIfNecessary()
		{
			if (xmlWriter != null)
			{
				// Disposal runs from the outermost layer: writer, then compressor, then file. Each
				// layer thus flushes into the one below before that one closes.
				xmlWriter.Dispose();
				xmlWriter = null;
				xmlWriterStream.Dispose();
				xmlWriterStream = null;
				uploadStream.Dispose();
				uploadStream = null;
			}
		}

		private void CloseFileReaderIfNecessary()
		{
			if (fileReaderStream != null)
			{
				fileReaderStream.Dispose();
			}
		}
	}
}
