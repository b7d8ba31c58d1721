/*
 * Turns template definitions, device settings and name translations into one binary byte sequence
 * and reduces it to an MD5 hex string. ComputeHash calls TemplRepositoryToStream, which writes tag
 * types through TemplTagTypeToStream and TemplPropertyToStream, then view controls, enums and
 * defaults, each section led by its item count; ComputeLanguageHash does the same for translated
 * names through TemplDataLanguageToStream. Entries tied to number 103 are skipped. The collection
 * writers sort the caller's lists in place, so hashing reorders its input. Every writer shares one
 * stream, which must be rewound before GetHashMD5 reads it.
 */
namespace IxmeDex.DbAccess
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization.Json;
    using System.Security.Cryptography;

    /// <summary>
    /// TemplStreamOperation.
    /// </summary>
    public class TemplStreamOperation
    {
        /// <summary>
        /// Number of the tag SignalParams.
        /// </summary>
        private const ushort SignalParamsTagNum = 103;

        /// <summary>
        /// TemplPropertyToStream.
        /// </summary>
        /// <param name="stream">  Потоковый выход.</param>
        /// <param name="templProperty"> .</param>
        public static void TemplPropertyToStream(Stream stream, CustomTemplProperty templProperty)
        {
#pragma warning disable SA1101 // Prefix local calls with this
            // Text fields are written as an int char count followed by the chars in the writer's
            // default UTF-8 encoding, so "abc" gives a 4-byte count then 3 bytes; the count is
            // chars, not bytes. Writers here are never disposed, since disposing a BinaryWriter
            // closes its stream by default and later writes on the shared stream would fail.
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(templProperty.Num);
            writer.Write(templProperty.Label.Length);
            writer.Write(templProperty.Label.ToCharArray());
            writer.Write(templProperty.GlobalName.Length);
            writer.Write(templProperty.GlobalName.ToCharArray());
            // UnitType.Num is also the value TemplRepositoryToStream compares with
            // SignalParamsTagNum when filtering view controls, enums and defaults.
            writer.Write(templProperty.UnitType.Num);

            // The four type checks are independent: a property matching one of these types appends
            // one extra type number, one matching none appends nothing, so the record length
            // depends on the runtime type.
            if (templProperty is TemplConstant)
                writer.Write((templProperty as TemplConstant).ConstantType.Num);

            if (templProperty is TemplInput)
                writer.Write((templProperty as TemplInput).InputType.Num);

            if (templProperty is TemplOutput)
                writer.Write((templProperty as TemplOutput).OutputType.Num);

            if (templProperty is TemplParam)
                writer.Write((templProperty as TemplParam).ParamType.Num);
#pragma warning restore SA1101 // Prefix local calls with this
        }

        /// <summary>
        /// TemplTagTypeToStream.
        /// </summary>
        /// <param name="stream"> .</param>
        /// <param name="tagType"> .</param>
        /// <param name="templData"> .</param>
        public static void TemplTagTypeToStream(Stream stream, TemplTagType tagType, TemplDataRepository templData)
        {
#pragma warning disable SA1101 // Prefix local calls with this
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(tagType.Num);
            writer.Write(tagType.Label.Length);
            writer.Write(tagType.Label.ToCharArray());
            writer.Write(tagType.GlobalName.Length);
            writer.Write(tagType.GlobalName.ToCharArray());

            // A null Directory writes nothing at all and leaves no marker, so the constant count
            // follows GlobalName directly; an empty string still writes a zero count.
            if (tagType.Directory != null)
            {
                writer.Write(tagType.Directory.Length);
                writer.Write(tagType.Directory.ToCharArray());
            }

            // Each property list is sorted with EntityNumComparer and then written as a count
            // followed by its records, so the bytes follow the comparer's order rather than
            // insertion order; the sort reorders the tag type's own lists.
            tagType.TemplConstants.Sort(new EntityNumComparer());
            writer.Write(tagType.TemplConstants.Count);
            tagType.TemplConstants.ForEach(a => TemplPropertyToStream(stream, a));

            tagType.TemplInputs.Sort(new EntityNumComparer());
            writer.Write(tagType.TemplInputs.Count);
            tagType.TemplInputs.ForEach(a => TemplPropertyToStream(stream, a));

            tagType.TemplOutputs.Sort(new EntityNumComparer());
            writer.Write(tagType.TemplOutputs.Count);
            tagType.TemplOutputs.ForEach(a => TemplPropertyToStream(stream, a));

            tagType.TemplParams.Sort(new EntityNumComparer());
            writer.Write(tagType.TemplParams.Count);
            tagType.TemplParams.ForEach(a => TemplPropertyToStream(stream, a));
#pragma warning restore SA1101 // Prefix local calls with this
        }

        /// <summary>
        /// ViewCtrlItemToStream.
        /// </summary>
        /// <param name="stream"> .</param>
        /// <param name="viewCtrl"> .</param>
        public static void ViewCtrlItemToStream(Stream stream, ViewCtrlItem viewCtrl)
        {
#pragma warning disable SA1101 // Prefix local calls with this
            BinaryWriter writer = new BinaryWriter(stream);
            // Kind is narrowed to one byte; every EntityKinds value fits, the largest being 255.
            writer.Write((byte)viewCtrl.OwnerTempl.Kind);
            writer.Write(viewCtrl.OwnerTempl.Num);
            // CtrlString uses the same count-plus-chars layout as the other text fields.
            writer.Write(viewCtrl.CtrlString.Length);
            writer.Write(viewCtrl.CtrlString.ToCharArray());
#pragma warning restore SA1101 // Prefix local calls with this
        }

        /// <summary>
        /// Writes a default record: owner kind as a byte, owner number, then Value as count plus
        /// chars.
        /// </summary>
        public static void DefaultItemToStream(Stream stream, DefaultItem defaultItem)
        {
#pragma warning disable SA1101 // Prefix local calls with this
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)defaultItem.OwnerTempl.Kind);
            writer.Write(defaultItem.OwnerTempl.Num);
            writer.Write(defaultItem.Value.Length);
            writer.Write(defaultItem.Value.ToCharArray());
#pragma warning restore SA1101 // Prefix local calls with this
        }

        /// <summary>
        /// Same layout as DefaultItemToStream, with Descrition appended as a second
        /// count-plus-chars field.
        /// </summary>
        public static void EnumItemToStream(Stream stream, EnumItem enumItem)
        {
#pragma warning disable SA1101 // Prefix local calls with this
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)enumItem.OwnerTempl.Kind);
            writer.Write(enumItem.OwnerTempl.Num);
            writer.Write(enumItem.Value.Length);
            writer.Write(enumItem.Value.ToCharArray());
            writer.Write(enumItem.Descrition.Length);
            writer.Write(enumItem.Descrition.ToCharArray());
#pragma warning restore SA1101 // Prefix local calls with this
        }

        /// <summary>
        /// TemplRepositoryToStream.
        /// </summary>
        /// <param name="stream"> Потоковый выход.</param>
        /// <param name="templData"> .</param>
        public static void TemplRepositoryToStream(Stream stream, TemplDataRepository templData)
        {
#pragma warning disable SA1101 // Prefix local calls with this
            BinaryWriter writer = new BinaryWriter(stream);
#pragma warning restore SA1101 // Prefix local calls with this

            // TagTypeList.
            templData.TemplTagTypes.Sort(new EntityNumComparer());

            // Ignore tag SignalParams.
            List<TemplTagType> templTagTypes =
                templData.TemplTagTypes.FindAll(a => !a.Num.Equals(SignalParamsTagNum));

#pragma warning disable SA1101 // Prefix local calls with this
            // The count written is that of the filtered list, so it matches the records that
            // follow; five tag types with one numbered 103 write 4.
            writer.Write(templTagTypes.Count);
#pragma warning restore SA1101 // Prefix local calls with this
            templTagTypes.ForEach(a => TemplTagTypeToStream(stream, a, templData));

            // ViewCtrlList.
            templData.ViewCtrls.Sort(new ViewCtrlItemComparer());

            // Ignore ViewCtrl SignalParams.
            // Property and Tag only.
            ListViewCtrl listViewCtrl = new ListViewCtrl();
            // Only owners of kind Constant, Input, Output or Parameter (tested by their UnitType
            // number) and Tag (tested by their own number) are kept; any other kind, such as
            // Character or None, matches no case and is dropped.
            foreach (ViewCtrlItem viewCtrl in templData.ViewCtrls)
            {
                switch (viewCtrl.OwnerTempl.Kind)
                {
                    case EntityKinds.Constant:
                    case EntityKinds.Input:
                    case EntityKinds.Output:
                    case EntityKinds.Parameter:
                        // A property owner is excluded when its UnitType number is 103, whatever
                        // its own number is.
                        if (!(viewCtrl.OwnerTempl as CustomTemplProperty).UnitType
                            .Num.Equals(SignalParamsTagNum))
                            listViewCtrl.Add(viewCtrl);
                        break;
                    case EntityKinds.Tag:
                        // A Tag owner is compared by its own number.
                        if (!viewCtrl.OwnerTempl.Num
                            .Equals(SignalParamsTagNum))
                            listViewCtrl.Add(viewCtrl);
                        break;
                }
            }

#pragma warning disable SA1101 // Prefix local calls with this
            // Filtering happens after sorting, so the kept items stay in ViewCtrlItemComparer
            // order.
            writer.Write(listViewCtrl.Count);
#pragma warning restore SA1101 // Prefix local calls with this
            listViewCtrl.ForEach(a => ViewCtrlItemToStream(stream, a));

            // Enums.
            templData.Enums.Sort(new EnumItemComparer());

            // Ignore tag SignalParams.
            ListEnums listEnums = new ListEnums();
            // Enums are sorted with EnumItemComparer and filtered by the same owner rules as view
            // controls.
            foreach (EnumItem enumItem in templData.Enums)
            {
                switch (enumItem.OwnerTempl.Kind)
                {
                    case EntityKinds.Constant:
                    case EntityKinds.Input:
                    case EntityKinds.Output:
                    case EntityKinds.Parameter:
                        if (!(enumItem.OwnerTempl as CustomTemplProperty).UnitType
                            .Num.Equals(SignalParamsTagNum))
                            listEnums.Add(enumItem);
                        break;
                    case EntityKinds.Tag:
                        if (!enumItem.OwnerTempl.Num
                            .Equals(SignalParamsTagNum))
                            listEnums.Add(enumItem);
                        break;
                }
            }

#pragma warning disable SA1101 // Prefix local calls with this
            writer.Write(listEnums.Count);
#pragma warning restore SA1101 // Prefix local calls with this
            listEnums.ForEach(a => EnumItemToStream(stream, a));

            // Defaults.
            templData.Defaults.Sort(new DefaultItemComparer());

            // Ignore tag SignalParams.
            ListDefaults listDefaults = new ListDefaults();
            // Defaults are sorted with DefaultItemComparer and filtered by the same owner rules
            // again.
            foreach (DefaultItem enumItem in templData.Defaults)
            {
                switch (enumItem.OwnerTempl.Kind)
                {
                    case EntityKinds.Constant:
                    case EntityKinds.Input:
                    case EntityKinds.Output:
                    case EntityKinds.Parameter:
                        if (!(enumItem.OwnerTempl as CustomTemplProperty).UnitType
                            .Num.Equals(SignalParamsTagNum))
                            listDefaults.Add(enumItem);
                        break;
                    case EntityKinds.Tag:
                        if (!enumItem.OwnerTempl.Num
                            .Equals(SignalParamsTagNum))
                            listDefaults.Add(enumItem);
                        break;
                }
            }

#pragma warning disable SA1101 // Prefix local calls with this
            // Sections always go in the order tag types, view controls, enums, defaults, each
            // after its count; changing that order or any count changes every hash built from this
            // stream.
            writer.Write(listDefaults.Count);
#pragma warning restore SA1101 // Prefix local calls with this
            listDefaults.ForEach(a => DefaultItemToStream(stream, a));
        }

        /// <summary>
        /// TemplDataLanguageToStream.
        /// </summary>
        /// <param name="stream"> .</param>
        /// <param name="templData"> .</param>
        public static void TemplDataLanguageToStream(Stream stream, TemplDataLanguage templData)
        {
            BinaryWriter writer = new BinaryWriter(stream);

            // Names.
            templData.Names.Sort(new TemplNameTranslateComparer());
            // Unlike the repository writer, no count precedes the names: pairs sorted with
            // TemplNameTranslateComparer are written back to back, so an empty Names list writes
            // zero bytes.
            foreach (TemplNameTranslate nameTranslate in templData.Names)
            {
                // Each pair writes SourceName then TargetName, both as count plus chars.
                writer.Write(nameTranslate.SourceName.Length);
                writer.Write(nameTranslate.SourceName.ToCharArray());
                writer.Write(nameTranslate.TargetName.Length);
                writer.Write(nameTranslate.TargetName.ToCharArray());
            }
        }

        /// <summary>
        /// GetHashMD5.
        /// </summary>
        /// <param name="stream"> .</param>
        /// <returns> .</returns>
        public static string GetHashMD5(Stream stream)
        {
            // ComputeHash reads from the stream's current position to its end, so callers rewind
            // first; a stream left at its end hashes as empty input.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(stream);

            string hashMD5 = string.Empty;
            // MD5 gives 16 bytes, each rendered as two lower-case hex digits, making a
            // 32-character string; bytes 0x0A then 0xFF become "0aff".
            for (int i = 0; i < hash.Length; i++)
            {
                hashMD5 += hash[i].ToString("x2");
            }

            return hashMD5;
        }

        /// <summary>
        /// ComputeHash.
        /// </summary>
        /// <param name="templData"> .</param>
        /// <param name="deviceCfg"> DeviceCfg.</param>
        /// <returns> .</returns>
        public static string ComputeHash(TemplDataRepository templData, DeviceInfoCfg deviceCfg)
        {
            string hashMD5 = string.Empty;

            using (MemoryStream stream = new MemoryStream())
            {
                // Templates to Stream.
                TemplRepositoryToStream(stream, templData);

                // DeviceCfg to Stream.
                BinaryWriter writer = new BinaryWriter(stream);
                // Device data is appended after the template sections on the same stream:
                // DeviceType as count plus chars, then Version in the form its type's Write
                // overload produces.
                writer.Write(deviceCfg.DeviceType.Length);
                writer.Write(deviceCfg.DeviceType.ToCharArray());
                writer.Write(deviceCfg.Version);
                // A fixed string literal ends the input; Write(string) adds its own length prefix
                // first, and changing the literal changes every hash.
                writer.Write("d577de25c2158339edb5099a4b66f1eb");
                // Writing leaves the position at the end; rewinding to 0 lets GetHashMD5 read
                // everything written rather than nothing.
                stream.Position = 0;

                hashMD5 = GetHashMD5(stream);
            }

            return hashMD5;
        }

        /// <summary>
        /// ComputeLanguageHash.
        /// </summary>
        /// <param name="templData"> .</param>
        /// <returns> .</returns>
        public static string ComputeLanguageHash(TemplDataLanguage templData)
        {
            string hashMD5 = string.Empty;

            using (MemoryStream stream = new MemoryStream())
            {
                // The language data goes alone into its own stream, with no device data, so this
                // hash changes only with the names.
                TemplDataLanguageToStream(stream, templData);

                // The same literal ends the language data, written through a writer created inline
                // and never kept.
                new BinaryWriter(stream).Write("d577de25c2158339edb5099a4b66f1eb");
                // Rewinding is needed here for the same reason as in ComputeHash.
                stream.Position = 0;

                hashMD5 = GetHashMD5(stream);
            }

            return hashMD5;
        }
    }
}
