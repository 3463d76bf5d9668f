/*
 * Writes log lines to a text file, opening it on first write and flushing each line; one static
 * lock serializes writes across all instances, and any error is swallowed.
 */
using System;
using System.IO;

namespace LanmeNia
{
	/// <summary>
	/// Log dosyasına çıktı verir.
	/// </summary>
	public class FileLoger : ILogViewer
	{
		[NonSerializedAttribute]
		private static object _busy=new object();
		private TextWriter _s;
		private string _path= "c:\\Rip.txt";

		public FileLoger(string path)
		{
			_path = path;
		}

		public void AddLog(string log) 
		{
			try
			{
				lock(_busy)
					AsynkronAddLog(log);
			}
			catch(System.Exception) {}// Herhangi bir problem olursa log probleminide yutarız.
		}

		private void Open() 
		{
			// Overwrites any existing file at this path.
			_s = new StreamWriter(_path);
		}

		private void AsynkronAddLog(string log) 
		{
			try
			{
				// The same thread already holds this lock from AddLog, so re-entering it cannot
				// deadlock.
				lock(_busy)
				{
					if(_s == null)
						Open();
					_s.WriteLine(log);
					_s.Flush();
				}
			}
			catch{}
		}
	}
}
