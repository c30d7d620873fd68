using System;

namespace ProgramInterfaces
{
	/// <summary>
	/// A key programming window: it raises MacroSaved when the user saves the key's macros and
	/// closes when told to.
	/// </summary>
	public interface iProgram
	{
		event EventHandler MacroSaved;

		void FormClose();
	}
}
