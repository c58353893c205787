// Stand-in of the host SDK's COM helpers. There is no COM on this machine: GetActiveObject answers as
// Windows does when no such application runs.
using System;
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        private const int MkEUnavailable = unchecked((int)0x800401E3);

        /// <summary>The running instance of the application registered under progId.</summary>
        public static object GetActiveObject(string progId) =>
            throw new COMException($"No running instance of {progId} (MK_E_UNAVAILABLE)", MkEUnavailable);
    }

    public static class ReflectionDynamicWrapperExtension
    {
        /// <summary>A dynamic view of the object whose members are read by reflection.</summary>
        public static dynamic Wrap(object target) => new ReflectionWrapper(target);

        private sealed class ReflectionWrapper(object target) : DynamicObject
        {
            public override bool TryGetMember(GetMemberBinder binder, out object? result)
            {
                result = target.GetType().InvokeMember(binder.Name,
                    BindingFlags.GetProperty | BindingFlags.GetField | BindingFlags.Public | BindingFlags.Instance,
                    null, target, null);
                return true;
            }
        }
    }
}
