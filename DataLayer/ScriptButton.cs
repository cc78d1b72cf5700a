/*
 * Script-facing button that takes its name and decoded text from a validation-form button.
 */
using System.Runtime.Serialization;
using Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
	public class ScriptButton : ScriptBaseComponent
	{
		public ScriptButton (CscValidationButton cscButton) : base (cscButton.Name, cscButton.Text)
		{
		}
	}
}
