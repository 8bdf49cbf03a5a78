namespace Lantevex.QuataTor.Data.Common.Archive
{
	/// <summary>
	/// An archive that ZipArchive can move entries to; callers use no member of it.
	/// </summary>
	internal interface IArchive
	{
	}
}
