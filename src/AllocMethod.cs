/*
 * Names two native memory allocation choices, HGlobal and CoTaskMem, as enum values.
 */
using System.Security.Policy;

namespace SetupBootstrapper
{
    internal enum AllocMethod
    {
        HGlobal,
        CoTaskMem
    };
}
