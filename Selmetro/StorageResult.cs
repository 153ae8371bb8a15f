/*
 * Enumeration of the four outcomes a storage load or save can report.
 */
namespace Selmetro
{
	public enum StorageResult { Succeeded, Failed, FileNotFound, Canceled };
}
