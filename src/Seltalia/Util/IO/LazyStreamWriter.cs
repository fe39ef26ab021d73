using System;
using System.IO;
using System.Text;

namespace Seltalia.Util.IO
{
	/// <summary>
	/// A writer on a file path that opens the file, as a plain StreamWriter on that path does, at
	/// its first write and not when it is made.
	/// </summary>
	public class LazyStreamWriter : TextWriter
	{
		private readonly String path;
		private StreamWriter writer;

		public LazyStreamWriter(String path)
		{
			this.path = path;
		}

		public override Encoding Encoding
		{
			get { return writer != null ? writer.Encoding : new UTF8Encoding(false); }
		}

		private StreamWriter Writer
		{
			get { return writer ?? (writer = new StreamWriter(path)); }
		}

		public override void Write(Char value)
		{
			Writer.Write(value);
		}

		public override void Write(String value)
		{
			Writer.Write(value);
		}

		public override void Write(Char[] buffer, Int32 index, Int32 count)
		{
			Writer.Write(buffer, index, count);
		}

		public override void Flush()
		{
			if (writer != null)
				writer.Flush();
		}

		protected override void Dispose(Boolean disposing)
		{
			if (disposing && writer != null)
				writer.Dispose();
			base.Dispose(disposing);
		}
	}
}
