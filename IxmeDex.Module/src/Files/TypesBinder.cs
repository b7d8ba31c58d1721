/*
 * Restricts JSON type names to a fixed list of shape, widget and document classes. Types are
 * written by their short class name only, and they are resolved back only to entries of Types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxmeDex.DbAccess;
using IxmeDex.DOM.Culture;
using IxmeDex.DOM;
using Drawio.Shapes;
using Drawio.Widgets;
using Newtonsoft.Json.Serialization;

namespace IxmeDex.Files
{
    public class TypesBinder : ISerializationBinder
    {
        /// <summary>
        /// Both lookup branches search only this list, so a type that is serialized without being
        /// listed here cannot be read back.
        /// </summary>
        public IList<Type> Types = new List<Type>
        {
            typeof(ArcShape),
            typeof(ConnShape),
            typeof(ElliShape),
            typeof(GridShape),
            typeof(GroupShape),
            typeof(HubShape),
            typeof(ImageShape),
            typeof(InvShape),
            typeof(JackShape),
            typeof(JumpDstShape),
            typeof(JumpSrcShape),
            typeof(LineShape),
            typeof(RectShape),
            typeof(TextShape),
            typeof(ButtonWidget),
            typeof(ConnectionPoint),
            typeof(TemplMacroTagType),
            typeof(JmpAssociation),
            typeof(MacroLibrary),
            typeof(MacroBook),
            typeof(MacroStencil),
            typeof(Document),
            typeof(PackedTag),
            typeof(PackedConnectionPoint),
            typeof(PackedAssociation),
            typeof(PackedCharacter),
            typeof(PackedConstant),
            typeof(PackedJmpAssociation),
            typeof(PackedParameter)
        };

        public Type BindToType(string assemblyName, string typeName)
        {
            // For these assembly names a containing match is used, so the listed type with the
            // longest name that occurs in typeName wins; list order only breaks ties.
            if (assemblyName == "Drawio" ||
                assemblyName == "IxmeDex.DbAccess" ||
                assemblyName == "IxmeDex.Module")
            {
                // For example, "PackedJmpAssociation" contains both "JmpAssociation" and
                // "PackedJmpAssociation", and the 20-character name is chosen over the
                // 14-character one.
                var t = Types.Where(t => typeName.Contains(t.Name)).OrderByDescending(t => t.Name.Length).FirstOrDefault();
                if (t == null)
                    throw new System.Exception(Strings.TypeBinderErrorNoType);

                return t;
            }
            else
                return Types.FirstOrDefault(t => t.Name == typeName);
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            // With no assembly name written, the $type value is just the class name, such as
            // RectShape, so reading it back takes the exact-match branch.
            assemblyName = null;
            typeName = serializedType.Name;
        }
    }
}
