/*
 * Resolves type names during binary deserialization by searching a fixed list of assemblies for a
 * type whose full name matches, ignoring the assembly name recorded in the stream.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace IXVEVO.PelnoRex.Zalrilix
{
    public class AssemblySerializationBinder : SerializationBinder
    {
        private Assembly[] availableAssemblies;

        public AssemblySerializationBinder(Assembly[] availableAssemblies)
        {
            this.availableAssemblies = availableAssemblies;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            for (int i = 0; i < availableAssemblies.Length; i++)
            {
                Type[] allTypes = availableAssemblies[i].GetTypes();
                for (int j = 0; j < allTypes.Length; j++)
                {
                    // Only the full type name is compared, so the first match in array order wins.
                    if (allTypes[j].FullName == typeName)
                    {
                        return allTypes[j];
                    }
                }
            }

            // Returning null lets the formatter fall back to its default type lookup.
            return null;
        }
    }
}
