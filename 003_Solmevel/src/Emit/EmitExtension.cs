/*
 * Emits at run time a public class with a public parameterless constructor and, for each
 * dictionary entry, a private field named "prv" plus the key, with a public get/set property of
 * the entry's type. Every type goes into one dynamic module made once per application domain, and
 * definitions run one call at a time under a lock on that module.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Solmevel.Emit
{
    /// <summary>
    /// Builds simple entity types at run time.
    /// </summary>
    public static class EmitExtension
    {
        /// <summary>
        /// Run-only access keeps the assembly in memory, and a second type of the same name in it
        /// makes DefineType throw.
        /// </summary>
        private static readonly ModuleBuilder Module = AppDomain.CurrentDomain
            .DefineDynamicAssembly(new AssemblyName("Solmevel.Emit.Entities"), AssemblyBuilderAccess.Run)
            .DefineDynamicModule("Entities");

        /// <summary>
        /// A public class named name with a public parameterless constructor and one public get/set
        /// property for each entry.
        /// </summary>
        public static Type CreateEntity(string name, Dictionary<string, Type> properties)
        {
            lock (Module)
            {
                var typeBuilder = Module.DefineType(name, TypeAttributes.Public | TypeAttributes.Class);
                typeBuilder.DefineDefaultConstructor(MethodAttributes.Public);
                foreach (var property in properties)
                {
                    var field = typeBuilder.DefineField("prv" + property.Key, property.Value, FieldAttributes.Private);
                    var propertyBuilder = typeBuilder.DefineProperty(property.Key, PropertyAttributes.None, property.Value, null);
                    const MethodAttributes accessor = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;

                    // The getter loads this, reads the field and returns it; the setter below
                    // loads this and the value and stores it.
                    var getter = typeBuilder.DefineMethod("get_" + property.Key, accessor, property.Value, Type.EmptyTypes);
                    var il = getter.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldfld, field);
                    il.Emit(OpCodes.Ret);
                    propertyBuilder.SetGetMethod(getter);

                    var setter = typeBuilder.DefineMethod("set_" + property.Key, accessor, null, new[] { property.Value });
                    il = setter.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldarg_1);
                    il.Emit(OpCodes.Stfld, field);
                    il.Emit(OpCodes.Ret);
                    propertyBuilder.SetSetMethod(setter);
                }
                // CreateType finishes the type; only then can it be instantiated.
                return typeBuilder.CreateType();
            }
        }
    }
}
