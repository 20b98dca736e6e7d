using System.Runtime.InteropServices;

namespace std;

// std::vector<SquareType>: allocator word, then first, last and end.
internal unsafe struct vector
{
    /// <summary>
    /// Module1 reads these fields by byte offset, so keep their order.
    /// </summary>
    internal void* allocator;
    internal Ataxx.SquareType* first;
    internal Ataxx.SquareType* last;
    internal Ataxx.SquareType* end;

    // malloc'd (AllocHGlobal under Mono), as Module1.delete frees it.
    internal static void Allocate(vector* vector, int count)
    {
        vector->first = (Ataxx.SquareType*)Marshal.AllocHGlobal(count * sizeof(Ataxx.SquareType));
        // Size and capacity both equal count, and the memory is not cleared.
        vector->last = vector->end = vector->first + count;
    }
}
