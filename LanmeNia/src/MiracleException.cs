using System;
using System.Runtime.Serialization;
namespace LanmeNia
{
	[Serializable]
	public class MiracleException : Exception, ISerializable
	{
		public enum Exx : uint{Stop, Continue, Ignore, UserCanceled, UserAbort, UserIgnore};
		public enum ExxT : uint {System=0, UnSupport, Internal};

		public Exx _exx = Exx.Stop;
		public ExxT _exxT;

		/// <summary>
		/// Every constructor except the deserializing one records its message through AddErr.
		/// Logging errors are swallowed so construction cannot fail because of them.
		/// </summary>
		public MiracleException() : base()
		{
			try
			{
				_exx=Exx.Stop;
				MiracleObject.AddErr("Dahili bir hata oluştu", "Dahili bir hata oluştu");
				this.HelpLink = "www.garrerel.com";
			}
			catch{}// Herhangi bir problem olursa, ex probleminide yutarız.
		}
		public MiracleException(string s) : base(s)
		{
			try
			{
				_exx=Exx.Stop;
				MiracleObject.AddErr(s, s);
				this.HelpLink = "www.garrerel.com";
			}
			catch{}// Herhangi bir problem olursa, ex probleminide yutarız.
		}
		public MiracleException(Exx exx, string s) : base(s)
		{
			try
			{
				_exx=exx;
				MiracleObject.AddErr(s, s);
				this.HelpLink = "www.garrerel.com";
			}
			catch{}// Herhangi bir problem olursa, ex probleminide yutarız.
		}
		/// <summary>
		/// The message joins with space and tab, e.g. "Read failed", "disk" gives "Read failed
		/// \tdisk". The log gets "Read faileddisk".
		/// </summary>
		public MiracleException(string s, string slog) : base(s + " \t"+ slog)
		{
			try
			{
				_exx=Exx.Stop;
				MiracleObject.AddErr(s, s + slog);
				this.HelpLink = "www.garrerel.com";
			}
			catch{}// Herhangi bir problem olursa, ex probleminide yutarız.
		}
		public MiracleException(Exx exx, string s, string slog) : base(s + " \t"+ slog)
		{
			try
			{
				_exx=exx;
				// Unlike the overloads without exx, only slog goes to the log, not s + slog.
				MiracleObject.AddErr(s, slog);
				this.HelpLink = "www.garrerel.com";
			}
			catch{}// Herhangi bir problem olursa, ex probleminide yutarız.
		}
		public MiracleException(string s, Exception inner): base(s, inner)
		{
			try
			{
				_exx=Exx.Stop;
				MiracleObject.AddErr(s, s);
				this.HelpLink = "www.garrerel.com";
			}
			catch{}// Herhangi bir problem olursa, ex probleminide yutarız.
		}
		public MiracleException(string s, string slog, Exception inner) : base(s + " \t"+slog, inner)
		{
			try
			{
				_exx=Exx.Stop;
				MiracleObject.AddErr(s, s + slog);
				this.HelpLink = "www.garrerel.com";
			}
			catch{}// Herhangi bir problem olursa, ex probleminide yutarız.
		}

		/// <summary>
		/// The deserializing constructor does not call AddErr, so a rehydrated exception is not
		/// logged again.
		/// </summary>
		public MiracleException(SerializationInfo info, StreamingContext context) : base (info, context)
		{
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);
		}
	}
}
