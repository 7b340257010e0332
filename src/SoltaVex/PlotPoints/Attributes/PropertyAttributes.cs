/*
 * Empty PropertyAttribute types used only as tags on serialized fields, such as ContextSlot on
 * SetUpSlot's slot name; none of them carries data.
 */
using UnityEngine;

namespace SoltaVex.PlotPoints.Attributes
{
	public class PlotPointTemplateSelectionAttribute : PropertyAttribute
	{}

	public class ContextAnimationAttribute : PropertyAttribute
	{}

	public class ContextSlotAttribute : PropertyAttribute
	{}

	public class ContextCharacterAttribute : PropertyAttribute
	{}

	public class ContextShotAttribute : PropertyAttribute
	{}
}
