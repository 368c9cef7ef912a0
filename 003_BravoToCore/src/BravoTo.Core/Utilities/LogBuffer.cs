/*
 * Keeps the most recent lines up to a fixed capacity and drops the oldest on overflow. Every
 * member goes through one lock, so Logger can add from any thread while readers take snapshots.
 */
namespace BravoTo.Core.Utilities;

using System.Collections.Generic;

/// <summary>
/// Pure FIFO ring buffer used by Logger for the last N log lines available to the tray UI.
/// </summary>
public sealed class LogBuffer
{
    private readonly int _capacity;
    private readonly List<string> _lines;
    private readonly object _lock = new();

    public LogBuffer(int capacity = 200)
    {
        if (capacity < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(capacity));
        }

        _capacity = capacity;
        _lines = new List<string>(capacity);
    }

    public int Capacity => _capacity;

    public void Add(string line)
    {
        ArgumentNullException.ThrowIfNull(line);

        lock (_lock)
        {
            _lines.Add(line);
            if (_lines.Count > _capacity)
            {
                // Each add leaves at most one line over capacity, so a single removal restores the
                // limit.
                _lines.RemoveAt(0);
            }
        }
    }

    public IReadOnlyList<string> ToList()
    {
        lock (_lock)
        {
            // Returns a copy, so callers can enumerate it while other threads keep adding.
            return _lines.ToList();
        }
    }

    public int Count
    {
        get
        {
            lock (_lock)
            {
                return _lines.Count;
            }
        }
    }
}
