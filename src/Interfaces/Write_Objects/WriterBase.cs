using System.Data;

namespace Interfaces.Write_Objects
{
	/// <summary>
	/// Base of every writer: reads a target into a DataSet and writes the writer's data to a
	/// target.
	/// </summary>
	public abstract class WriterBase
	{
		/// <summary>
		/// Reads the target file into a DataSet.
		/// </summary>
		/// <param name="strTarget">path to the input file</param>
		public abstract DataSet Read(string strTarget);

		/// <summary>
		/// Writes the writer's data to the target file.
		/// </summary>
		/// <param name="strTarget">path to the output file</param>
		public abstract void Write(string strTarget);
	}
}
