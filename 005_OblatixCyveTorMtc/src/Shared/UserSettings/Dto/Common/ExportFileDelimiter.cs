/*
 * The separator between fields of an export file: comma or tab.
 */
namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
	public enum ExportFileDelimiter
	{
		Comma,
		Tab
	}
}
