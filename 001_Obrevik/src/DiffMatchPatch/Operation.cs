/*
 * Lists the three kinds of edit step a diff can record.
 */
using System.Diagnostics.CodeAnalysis;

namespace DiffMatchPatch
{
    public enum Operation
    {
        DELETE, INSERT, EQUAL
    }
}
