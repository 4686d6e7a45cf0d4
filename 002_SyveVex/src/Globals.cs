/*
 * Name of the group used to look up shared parameter definitions.
 */
namespace SyveVex
{
	class Globals
	{
		public const string ParameterDefinitionGroup = "CADClick";		
	}
}
