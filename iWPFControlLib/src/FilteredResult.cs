/*
 * Holds a single integer Id in a small mutable struct.
 */
namespace iWPFControlLib
{
    public struct FilteredResult
    {
        public int Id { get; set; }
    }
}
