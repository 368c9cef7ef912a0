/*
 * One cleanup category found by a scan: the folders to search and the file pattern to use, totals
 * in bytes and files, and flags for selection and safety. SearchPattern defaults to "*", which
 * matches every file.
 */
using BravoTo.Core.Enums;
namespace BravoTo.Core.Models;
public class CleanupItem
{
    public CleanupCategoryType Category { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public long SizeBytes { get; set; }
    public int FileCount { get; set; }
    public bool IsSelected { get; set; }
    public bool IsSafe { get; set; }
    public string SearchPattern { get; set; } = "*";
    public List<string> DirectoryPaths { get; set; } = new();
}
