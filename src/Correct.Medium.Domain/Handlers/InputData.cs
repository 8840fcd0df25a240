/*
 * Holds the files of one input batch in a new list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Correct.Medium.Domain.Handlers;

public class InputData
{
    public List<InputFile> Files { get; }

    public InputData(IEnumerable<InputFile> files)
    {
        // ToList copies the sequence, so a null argument throws here.
        Files = files.ToList();
    }
}
