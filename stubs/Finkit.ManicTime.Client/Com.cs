// Stand-in of the host SDK's COM helpers. GetActiveObject asks COM for the running object of a ProgID;
// where there is no COM (ole32/oleaut32 cannot be loaded) that call throws.
using System;
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        /// <summary>The running instance of the application registered under progId.</summary>
        public static object GetActiveObject(string progId)
        {
            CLSIDFromProgID(progId, out var clsid);
            GetActiveObject(ref clsid, IntPtr.Zero, out var runningObject);
            return runningObject;
        }

        [DllImport("ole32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void CLSIDFromProgID(string progId, out Guid clsid);

        [DllImport("oleaut32.dll", PreserveSig = false)]
        private static extern void GetActiveObject(ref Guid clsid, IntPtr reserved, [MarshalAs(UnmanagedType.IUnknown)] out object runningObject);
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
