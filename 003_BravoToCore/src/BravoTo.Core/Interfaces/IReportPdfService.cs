/*
 * Contract for writing prepared report content as a PDF into a folder, returning the file path.
 */
using BravoTo.Core.Utilities;
namespace BravoTo.Core.Interfaces;

public interface IReportPdfService
{
    Task<string> GeneratePdfAsync(ReportContent content, string language, string directory);
}
