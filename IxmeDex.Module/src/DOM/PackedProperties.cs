/*
 * Builds detached snapshots of logic elements. Each packed type copies labels, type codes and
 * values as strings from its source and keeps a reference back to that source. A PackedTag gathers
 * from a logic chain every constant, parameter and character that belongs to its tag, and it
 * remembers the tag it replaced. Associations and connection points refer to packed tags rather
 * than raw ones, and PackedTagOrderComrarer sorts packed tags by Order.
 */
using IxmeDex.Core;
using IxmeDex.DbAccess;
using System;
using System.Collections.Generic;

namespace IxmeDex.DOM
{
    public class PackedTagOrderComrarer : IComparer<PackedTag>
    {
        /// <summary>
        /// Sorts ascending by Order: orders 2 and 5 give a negative result, so the tag with order 2
        /// sorts first.
        /// </summary>
        public int Compare(PackedTag x, PackedTag y)
        {
            return x.Order.CompareTo(y.Order);
        }
    }

    public class PackedTag
    {
        private GenericTag tag;

        /// <summary>
        /// Each assignment moves the current tag into OldTag, so only the immediately previous tag
        /// is kept.
        /// </summary>
        public GenericTag Tag { get => tag; set { OldTag = tag; tag = value; } }
        public GenericTag OldTag { get; private set; }
        public ushort Order { get; set; }
        public TemplTagType UnitType { get; set; }
        public string Label { get; set; }
        public List<PackedConstant> Constants { get; set; }
        public List<PackedParameter> Parameters { get; set; }
        public List<PackedCharacter> Characters { get; set; }

        public PackedTag() { }
        /// <summary>
        /// A null tag throws when its UnitType is read.
        /// </summary>
        public PackedTag(GenericTag tag, LogicChain chain)
        {
            UnitType = tag.UnitType;
            Label = tag.UnitType.Label;
            // Assigned to the field rather than the property, so a freshly built pack has no
            // OldTag.
            this.tag = tag;
            Order = tag.Order;
            OldTag = null;
            Constants = new List<PackedConstant>();
            Parameters = new List<PackedParameter>();
            Characters = new List<PackedCharacter>();
            // Without a chain the three lists stay empty; with one, each element whose Tag equals
            // this tag is wrapped, in the chain's order.
            if (chain != null)
            {
                chain.Constants.FindAll(a => a.Tag.Equals(tag)).ForEach(a => Constants.Add(new PackedConstant(a)));
                chain.Parameters.FindAll(a => a.Tag.Equals(tag)).ForEach(a => Parameters.Add(new PackedParameter(a)));
                chain.Characters.FindAll(a => a.Tag.Equals(tag)).ForEach(a => Characters.Add(new PackedCharacter(a)));
            }
        }
    }

    public class PackedConstant
    {
        /// <summary>
        /// Set only by the converting constructor; the parameterless one leaves it null.
        /// </summary>
        public readonly Constant constant;

        public CustomTemplProperty TemplProperty { get; set; }
        public string Label { get; set; }
        public ConstantTypes ValueType { get; set; }
        public string StringValue { get; set; }

        public PackedConstant() { }
        public PackedConstant(Constant constant)
        {
            TemplProperty = constant.TemplProperty;
            Label = constant.TemplProperty.Label;
            ValueType = constant.Value.ConstType;
            StringValue = Convert.ToString(constant.Value);
            this.constant = constant;
        }
    }

    public class PackedParameter
    {
        public readonly Parameter parameter;

        public CustomTemplProperty TemplProperty { get; set; }
        public string Label { get; set; }
        public ValueTypes ValueType { get; set; }
        public string StringValue { get; set; }

        public PackedParameter() { }
        public PackedParameter(Parameter parameter)
        {
            TemplProperty = parameter.TemplProperty;
            Label = parameter.TemplProperty.Label;
            // Keeps the parameter's data type next to its text, so the kind of the value survives
            // the string copy.
            ValueType = parameter.Value.DataType;
            StringValue = Convert.ToString(parameter.Value);
            this.parameter = parameter;
        }
    }

    public class PackedCharacter
    {
        public readonly Character character;

        public CustomTemplProperty TemplProperty { get; set; }
        public string Label { get; set; }
        public string StringValue { get; set; }

        public PackedCharacter() { }
        public PackedCharacter(Character character)
        {
            TemplProperty = character.TemplProperty;
            Label = character.TemplProperty.Label;
            // Characters already hold text, so no conversion or type field is needed.
            StringValue = character.Value;
            this.character = character;
        }
    }

    public class PackedConnectionPoint
    {
        public PackedTag Tag { get; set; }

        public CustomTemplProperty TemplProperty { get; set; }
        public string Label { get; set; }
        public EntityKinds EntityKind { get; set; }

        public PackedConnectionPoint() { }
        public PackedConnectionPoint(PackedTag tag, CustomTemplProperty templProperty)
        {
            Tag = tag;
            TemplProperty = templProperty;
            // Label and entity kind are copied from the property, so it must not be null.
            Label = templProperty.Label;
            EntityKind = templProperty.Kind;
        }
    }

    public class PackedJmpAssociation
    {
        /// <summary>
        /// Fixed at construction; this type has no parameterless constructor.
        /// </summary>
        public readonly PackedConnectionPoint ConnectionPoint;

        public PackedJmpAssociation(PackedConnectionPoint packedConnectionPoint)
        {
            ConnectionPoint = packedConnectionPoint;
        }
    }

    public class PackedAssociation
    {
        public readonly Association association;

        public PackedTag Source { get; set; }
        public TemplOutput SrcOut { get; set; }
        public string SrcOutLabel { get; set; }
        public PackedTag Destination { get; set; }
        public TemplInput DstIn { get; set; }
        public string DstInLabel { get; set; }
        public byte PrepFlags { get; set; }
        public ushort QualityMask { get; set; }

        public PackedAssociation() { }
        /// <summary>
        /// Labels are read from srcOut and dstIn, so both must be non-null; PrepFlags and
        /// QualityMask are stored as given.
        /// </summary>
        public PackedAssociation(Association association, PackedTag source, TemplOutput srcOut, PackedTag destination, TemplInput dstIn, byte prepFlags, ushort qualityMask)
        {
            this.association = association;
            Source = source;
            SrcOut = srcOut;
            SrcOutLabel = srcOut.Label;
            Destination = destination;
            DstIn = dstIn;
            DstInLabel = dstIn.Label;
            PrepFlags = prepFlags;
            QualityMask = qualityMask;
        }
    }
}
