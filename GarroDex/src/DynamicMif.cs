/*
 * Builds, on first use of the class, an in-memory class whose static methods are native imports.
 * They are copied from the public static methods of MifWrapper but point at a fixed absolute
 * library path. Public delegate fields are then bound to those methods by name. Callers reach the
 * generated methods only through these fields, since the generated type is not public. The static
 * constructor runs CreateDynamicType once, which calls GetDynamicDllPath for every copied method,
 * and then fills each field with Delegate.CreateDelegate. Any failure during this setup surfaces
 * as a TypeInitializationException on first use, after which the class stays unusable in that
 * application domain.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Reflection.Emit;

namespace GarroDex
{
    public class DynamicMif
    {
        #region interface delegate

        /// <summary>
        /// Each delegate type mirrors a native export; its parameter and return types must match
        /// the generated method of the same name, or Delegate.CreateDelegate in the static
        /// constructor throws.
        /// </summary>
        public delegate int mfGetActiveColorwayIndexDelegate(int handle);
        public delegate string mfGetChannelColorDescDelegate(int handle, int channel);
        public delegate string mfGetChannelColorNameDelegate(int handle, int channel);
        public delegate string mfGetChannelNameDelegate(int handle, int channel);
        public delegate uint mfGetChannelColorRGBDelegate(int handle, int channel);
        public delegate int mfGetChannelCountDelegate(int handle);
        public delegate string mfGetColorwayNameDelegate(int handle);
        public delegate int mfGetDPIDelegate(int handle);
        public delegate string mfGetDesignNameDelegate(int handle);
        public delegate int mfGetHeightDelegate(int handle);
        public delegate int mfGetWidthDelegate(int handle);

        /// <summary>
        /// Unsafe because the native side writes pixel data straight into buffer; the caller must
        /// keep that memory fixed for the duration of the call.
        /// </summary>
        public unsafe delegate int mfReadRGBLineDelegate(int handle, int line, byte* buffer);

        public delegate void mfRemoveAllDelegate();
        public delegate int mfRemoveMIFDelegate(int handle);
        public delegate int mfSavePreviewDelegate(int handle, string lpszPath);
        public delegate int mfSetActiveColorwayDelegate(int handle, int index);
        public delegate int mfLoadMIFDelegate(string lpszPath);
        public delegate int mfGetColorwayCountDelegate(int handle);
        /// <summary>
        /// ProtectionMethod takes the same kind of value that MifWrapper.Init passes to its own
        /// mfInit as the application id.
        /// </summary>
        public delegate int mfInitDelegate(int ProtectionMethod, uint idLang);
        #endregion

        #region Static Interface
        /// <summary>
        /// Type returned by CreateDynamicType; the static constructor looks up every bound method
        /// on it by name.
        /// </summary>
        private static Type _dynamicType;

        /// <summary>
        /// Public, mutable static fields: once the static constructor binds them, any caller can
        /// still overwrite one, and all later callers then see the replacement.
        /// </summary>
        public static DynamicMif.mfInitDelegate mfInit;
        public static DynamicMif.mfLoadMIFDelegate mfLoadMIF;
        public static DynamicMif.mfRemoveMIFDelegate mfRemoveMIF;
        public static DynamicMif.mfRemoveAllDelegate mfRemoveAll;
        public static DynamicMif.mfGetDesignNameDelegate mfGetDesignName;
        public static DynamicMif.mfGetColorwayNameDelegate mfGetColorwayName;
        public static DynamicMif.mfGetColorwayCountDelegate mfGetColorwayCount;
        public static DynamicMif.mfGetActiveColorwayIndexDelegate mfGetActiveColorwayIndex;
        public static DynamicMif.mfSetActiveColorwayDelegate mfSetActiveColorway;
        public static DynamicMif.mfGetWidthDelegate mfGetWidth;
        public static DynamicMif.mfGetHeightDelegate mfGetHeight;
        public static DynamicMif.mfGetDPIDelegate mfGetDPI;
        public static DynamicMif.mfGetChannelCountDelegate mfGetChannelCount;
        public static DynamicMif.mfGetChannelNameDelegate mfGetChannelName;
        public static DynamicMif.mfGetChannelColorRGBDelegate mfGetChannelColorRGB;
        public static DynamicMif.mfGetChannelColorNameDelegate mfGetChannelColorName;
        public static DynamicMif.mfGetChannelColorDescDelegate mfGetChannelColorDesc;
        public static DynamicMif.mfReadRGBLineDelegate mfReadRGBLine;
        public static DynamicMif.mfSavePreviewDelegate mfSavePreview;

        /// <summary>
        /// Private, so the class is used only through its static members.
        /// </summary>
        private DynamicMif()
        {
        }

        /// <summary>
        /// The runtime runs this once per application domain, before the first access to any static
        /// member.
        /// </summary>
        static DynamicMif()
        {
            // The name is only a prefix: CreateDynamicType appends Assembly, Module and Type to
            // it, so the generated class is named DynamicOldRipType.
            _dynamicType = CreateDynamicType(typeof(MifWrapper), "DynamicOldRip");

            // A null type becomes an exception here, which the runtime wraps in
            // TypeInitializationException for the caller.
            if (_dynamicType == null)
                throw new Exception();

            // Each line looks up the generated method by its exact name; GetMethod returns null
            // for a missing name and throws when several overloads share it, and either outcome
            // aborts the whole initializer.
            mfInit = Delegate.CreateDelegate(typeof(DynamicMif.mfInitDelegate), _dynamicType.GetMethod("mfInit")) as DynamicMif.mfInitDelegate;
            mfLoadMIF = Delegate.CreateDelegate(typeof(DynamicMif.mfLoadMIFDelegate), _dynamicType.GetMethod("mfLoadMIF")) as DynamicMif.mfLoadMIFDelegate;
            mfRemoveMIF = Delegate.CreateDelegate(typeof(DynamicMif.mfRemoveMIFDelegate), _dynamicType.GetMethod("mfRemoveMIF")) as DynamicMif.mfRemoveMIFDelegate;
            mfRemoveAll = Delegate.CreateDelegate(typeof(DynamicMif.mfRemoveAllDelegate), _dynamicType.GetMethod("mfRemoveAll")) as DynamicMif.mfRemoveAllDelegate;
            mfGetDesignName = Delegate.CreateDelegate(typeof(DynamicMif.mfGetDesignNameDelegate), _dynamicType.GetMethod("mfGetDesignName")) as DynamicMif.mfGetDesignNameDelegate;
            mfGetColorwayName = Delegate.CreateDelegate(typeof(DynamicMif.mfGetColorwayNameDelegate), _dynamicType.GetMethod("mfGetColorwayName")) as DynamicMif.mfGetColorwayNameDelegate;
            mfGetColorwayCount = Delegate.CreateDelegate(typeof(DynamicMif.mfGetColorwayCountDelegate), _dynamicType.GetMethod("mfGetColorwayCount")) as DynamicMif.mfGetColorwayCountDelegate;
            mfGetActiveColorwayIndex = Delegate.CreateDelegate(typeof(DynamicMif.mfGetActiveColorwayIndexDelegate), _dynamicType.GetMethod("mfGetActiveColorwayIndex")) as DynamicMif.mfGetActiveColorwayIndexDelegate;
            mfSetActiveColorway = Delegate.CreateDelegate(typeof(DynamicMif.mfSetActiveColorwayDelegate), _dynamicType.GetMethod("mfSetActiveColorway")) as DynamicMif.mfSetActiveColorwayDelegate;
            mfGetWidth = Delegate.CreateDelegate(typeof(DynamicMif.mfGetWidthDelegate), _dynamicType.GetMethod("mfGetWidth")) as DynamicMif.mfGetWidthDelegate;
            mfGetHeight = Delegate.CreateDelegate(typeof(DynamicMif.mfGetHeightDelegate), _dynamicType.GetMethod("mfGetHeight")) as DynamicMif.mfGetHeightDelegate;
            mfGetDPI = Delegate.CreateDelegate(typeof(DynamicMif.mfGetDPIDelegate), _dynamicType.GetMethod("mfGetDPI")) as DynamicMif.mfGetDPIDelegate;
            mfGetChannelCount = Delegate.CreateDelegate(typeof(DynamicMif.mfGetChannelCountDelegate), _dynamicType.GetMethod("mfGetChannelCount")) as DynamicMif.mfGetChannelCountDelegate;
            mfGetChannelName = Delegate.CreateDelegate(typeof(DynamicMif.mfGetChannelNameDelegate), _dynamicType.GetMethod("mfGetChannelName")) as DynamicMif.mfGetChannelNameDelegate;
            mfGetChannelColorRGB = Delegate.CreateDelegate(typeof(DynamicMif.mfGetChannelColorRGBDelegate), _dynamicType.GetMethod("mfGetChannelColorRGB")) as DynamicMif.mfGetChannelColorRGBDelegate;
            mfGetChannelColorName = Delegate.CreateDelegate(typeof(DynamicMif.mfGetChannelColorNameDelegate), _dynamicType.GetMethod("mfGetChannelColorName")) as DynamicMif.mfGetChannelColorNameDelegate;
            mfGetChannelColorDesc = Delegate.CreateDelegate(typeof(DynamicMif.mfGetChannelColorDescDelegate), _dynamicType.GetMethod("mfGetChannelColorDesc")) as DynamicMif.mfGetChannelColorDescDelegate;
            mfReadRGBLine = Delegate.CreateDelegate(typeof(DynamicMif.mfReadRGBLineDelegate), _dynamicType.GetMethod("mfReadRGBLine")) as DynamicMif.mfReadRGBLineDelegate;
            mfSavePreview = Delegate.CreateDelegate(typeof(DynamicMif.mfSavePreviewDelegate), _dynamicType.GetMethod("mfSavePreview")) as DynamicMif.mfSavePreviewDelegate;
        }

        /// <summary>
        /// Emits a non-public type into a new dynamic assembly, with one native-import method per
        /// public static method of originalType, keeping its name, attributes, return type,
        /// parameter types and parameter names.
        /// </summary>
        private static Type CreateDynamicType(Type originalType, string dynamicBaseName)
        {
            AssemblyName dynamicAsmName = new AssemblyName();
            dynamicAsmName.Name = dynamicBaseName + "Assembly";
            // RunAndSave lets the assembly run in memory and also be written to disk; the module
            // file name matters only if it is saved, and this method never saves it.
            AssemblyBuilder dynamicAsm =
                   System.AppDomain.CurrentDomain.DefineDynamicAssembly
                   (dynamicAsmName, AssemblyBuilderAccess.RunAndSave);
            ModuleBuilder dynamicModule = dynamicAsm.DefineDynamicModule(dynamicBaseName + "Module", dynamicBaseName + ".dll");
            // NotPublic keeps the type out of reach except through reflection, which is how the
            // static constructor binds to it.
            TypeBuilder dynamicType = dynamicModule.DefineType(dynamicBaseName + "Type", TypeAttributes.NotPublic);

            // Only public static members are copied, so private externs and instance methods are
            // left out; public static managed helpers are copied too and become native imports
            // under their own names.
            MethodInfo[] methodInfos = originalType.GetMethods(BindingFlags.Public | BindingFlags.Static);
            for (int i = 0; i < methodInfos.GetLength(0); i++)
            {
                MethodInfo originalMethodInfo = methodInfos[i];

                ParameterInfo[] originalParameterInfos = originalMethodInfo.GetParameters();
                int numParams = originalParameterInfos.GetLength(0);
                Type[] paramTypes = new Type[numParams];
                ParameterAttributes[] paramAttrs = new ParameterAttributes[numParams];

                // Types and attributes are collected first because DefinePInvokeMethod needs the
                // full type array up front, while names and attributes are attached to each
                // parameter afterwards.
                for (int j = 0; j < numParams; j++)
                {
                    paramTypes[j] = originalParameterInfos[j].ParameterType;
                    paramAttrs[j] = originalParameterInfos[j].Attributes;
                }

                // The method name doubles as the entry point, so an EntryPoint on the source's
                // DllImport is not carried over; CallingConvention here is the managed one, while
                // the unmanaged convention is always Cdecl and strings use CharSet.Auto, whatever
                // the source's DllImport said.
                MethodBuilder methodBuilder = dynamicType.DefinePInvokeMethod(
                    originalMethodInfo.Name,
                    GetDynamicDllPath(),
                    originalMethodInfo.Attributes,
                    originalMethodInfo.CallingConvention,
                    originalMethodInfo.ReturnType,
                    paramTypes,
                    System.Runtime.InteropServices.CallingConvention.Cdecl,
                    System.Runtime.InteropServices.CharSet.Auto);

                // Positions start at 1 because position 0 denotes the return value.
                for (int j = 0; j < numParams; j++)
                    methodBuilder.DefineParameter(j + 1, paramAttrs[j], originalParameterInfos[j].Name);

                // Copies implementation flags such as PreserveSig, so the generated import handles
                // the native return value the same way the source method does.
                methodBuilder.SetImplementationFlags(originalMethodInfo.GetMethodImplementationFlags());
            }

            // Baking finalizes the type; no members can be added after this, and every call to
            // this method builds a separate assembly.
            Type ret = dynamicType.CreateType();

            return ret;
        }

        /// <summary>
        /// Every generated import loads the library from this absolute path, unlike MifWrapper,
        /// whose imports use a bare file name; a missing file shows up on the first delegate call,
        /// not while the type is built.
        /// </summary>
        private static string GetDynamicDllPath()
        {
            return @"C:\Program Files\DALTATRO\Miracle Colorway 2.0\MIFInterface.dll";
        }
        #endregion

    }
}
