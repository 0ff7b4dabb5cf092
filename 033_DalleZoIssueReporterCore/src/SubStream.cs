namespace DalleZo.IssueReporter.Core
{
	using System;
	using System.IO;

	/// <summary>
	/// A read-only window of at most length bytes that starts offset bytes after the source's
	/// current position and reads on from there, so consecutive sub-streams over one source
	/// give its consecutive parts.
	/// </summary>
	internal class SubStream : Stream
	{
		private readonly Stream _source;
		private readonly long _length;
		private long _position;

		internal SubStream(Stream source, long offset, long length)
		{
			_source = source;
			if (offset > 0)
			{
				if (source.CanSeek)
				{
					source.Seek(offset, SeekOrigin.Current);
				}
				else
				{
					new SubStream(source, 0, offset).CopyTo(Null);
				}
			}
			_length = Math.Max(0, Math.Min(length, source.Length - source.Position));
		}

		public override bool CanRead => true;

		public override bool CanSeek => false;

		public override bool CanWrite => false;

		public override long Length => _length;

		public override long Position
		{
			get { return _position; }
			set { throw new NotSupportedException(); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			var read = _source.Read(buffer, offset, (int)Math.Min(count, _length - _position));
			_position += read;
			return read;
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}
	}
}
