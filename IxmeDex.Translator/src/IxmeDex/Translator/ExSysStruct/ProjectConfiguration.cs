/*
 * Builds a binary image of a project: a header, an optional block of macro templates, then the
 * main logic chain's tags, associations and parameters, each framed by a marker byte and a size.
 * The Get*Size methods compute sizes up front and must count exactly what the *BinSerialize
 * methods write, because every size is written before its contents. Tags take their values from
 * the chain's Constants list; string constants bound to a "BL" file reference are read from disk
 * as raw bytes. BinSerialize reserves two header uints, writes everything, then seeks back to fill
 * them in. Sorting the tag and template-constant lists reorders the repository's own lists in
 * place.
 */
using System.Linq;
using System;
using System.IO;
using System.Text;
using IxmeDex.DbAccess;

namespace IxmeDex.Translator.ExSysStruct
{
    public static class ProjectConfiguration
    {
        #region private
        #region бинарная сериализация
        #region проверка размера структуры
        /// <summary>
        /// Counts the body bytes of one tag record, the part after its marker byte and size ushort.
        /// Each numeric constant type adds a fixed size; a string adds its payload length plus a
        /// 2-byte length prefix. Throws when a string or file payload exceeds 32767 bytes.
        /// CommonPartBinWrite calls this before writing anything, so the limit is enforced before
        /// any of the tag's bytes reach the stream.
        /// </summary>
        private static ushort GetTagSize(DatabaseService dbService, GenericTag tag, LogicChain chain)
        {
            ushort res = 3; //Тип типа, тип экземпляра, размер типа
            // Macro tags carry the extra UserType value that ends CommonPartBinWrite.
            if (tag.UnitType.Num == TemplTagType.MACRO_TAG) res++;
            // Sorts the shared template constant list in place. The order does not change the
            // total, and TagBinSerialize later re-sorts the same list by Num.
            tag.UnitType.TemplConstants.Sort((a, b) => a.ConstantType.Num.CompareTo(b.ConstantType.Num));
            // Every template constant is counted here, including numbers 1 and 2, which
            // TagBinSerialize skips because CommonPartBinWrite writes their values in its fixed
            // part.
            foreach (TemplConstant tc in tag.UnitType.TemplConstants)
            {
                switch (tc.ConstantType.ConstantType)
                {
                    case ConstantTypes.Bool: res++; break;
                    case ConstantTypes.Float: res += 4; break;
                    case ConstantTypes.Int32: res += 4; break;
                    case ConstantTypes.UInt32: res += 4; break;
                    case ConstantTypes.UInt16: res += 2; break;
                    case ConstantTypes.Int16: res += 2; break;
                    case ConstantTypes.Byte: res++; break;
                    case ConstantTypes.String:
                        // Only a constant bound to this exact tag and template property adds
                        // payload bytes; without one, only the length prefix is counted.
                        Constant c = chain.Constants.Find(p => p.Tag.Equals(tag) && p.TemplProperty.Equals(tc));
                        if(c != null)
                        {
                            ViewCtrlItem vci = dbService.GetPropertyViewCtrl(c.TemplProperty);
                            ViewFileRefCmdItem vfile = null;
                            int strLen = 0;
                            if(vci != null)
                            {
                                vfile = vci.HasFileRefCmdItem();
                            }
                            // A property whose view control has a file reference of type "BL"
                            // holds a file path. Its size is the file's length in bytes, written
                            // raw with no terminator. FileMode.Open throws if the file does not
                            // exist.
                            if ((vfile != null) && vfile.FileType.Equals("BL"))
                            {
                                using FileStream fs = new FileStream(Convert.ToString(c.Value), FileMode.Open, FileAccess.Read);
                                strLen = (int)fs.Length;
                                fs.Close();
                            }
                            else
                            {
                                char[] str = Convert.ToString(c.Value).ToCharArray();
                                // One extra byte for the zero terminator written after the UTF-8
                                // bytes; an empty string is written with no terminator. For "ab"
                                // this gives 3, plus the 2-byte length below, 5 in total.
                                strLen = Encoding.UTF8.GetByteCount(str);
                                if (strLen != 0) strLen++;
                            }
                            // The limit also keeps the length inside the ushort prefix that
                            // TagBinSerialize writes.
                            if (strLen > 32767)
                                throw new Exception(string.Format(Culture.Strings.StringConstLenError, tag.ID, c.ID));
                            res += (ushort)strLen;
                        }
                        // The 2-byte prefix is counted even when the constant is missing, matching
                        // the zero-length ushort TagBinSerialize writes in that case.
                        res += 2; break;
                    case ConstantTypes.ValueType: res++; break;
                }
            }
            return res;
        }

        private static ushort GetTagSectionSize(DatabaseService dbService, GenericTag tag, LogicChain chain)
        {
            ushort res = GetTagSize(dbService, tag, chain);//Тег
            // Adds the marker byte 241 and the ushort size that CommonPartBinWrite writes before
            // the body, so a 10-byte body gives a 13-byte section.
            return (ushort)(res != 0 ? res + 1 + 2 : 0);//обертка для тега
        }

        /// <summary>
        /// This value is also written as the size byte of each association record.
        /// </summary>
        private static byte GetConnectionSize()
        {
            return 11;
        }

        /// <summary>
        /// Adds the 243 marker and the one-byte size, so each association section takes 13 bytes
        /// and three associations make a 39-byte block.
        /// </summary>
        private static byte GetConnectionSectionSize()
        {
            return (byte)(GetConnectionSize() + 2);
        }

        private static byte GetParameterSize()
        {
            return 10;
        }

        /// <summary>
        /// Parameters use the same framing: a 245 marker and a one-byte size around a 10-byte body,
        /// 12 bytes per section.
        /// </summary>
        private static byte GetParameterSectionSize()
        {
            return (byte)(GetParameterSize() + 2);
        }

        /// <summary>
        /// Mirrors what MacroTemplateBinSerialize writes after its own marker and size. The 1
        /// stands for the UserType written right after the size, and each 3 stands for a section
        /// marker byte plus its ushort size. Example: two 13-byte tag sections, one association and
        /// no parameters give 1+3+26+3+13+3+0 = 49.
        /// </summary>
        private static ushort GetMacroTemplateSize(DatabaseService dbService, LogicChain macro)
        {
            return (ushort)(  
                1 + 3 +//Префикс для макрошаблона
                macro.Tags.Sum(a => GetTagSectionSize(dbService, a, macro)) + 3 +//Теги
                macro.Associations.Sum(a => GetConnectionSectionSize()) + 3 +//Связи
                macro.Parameters.Sum(a => GetParameterSectionSize())//Параметры
                );
        }

        /// <summary>
        /// Adds the 247 marker and the ushort size that precede each macro template; BinSerialize
        /// sums these sizes for the 246 block size.
        /// </summary>
        private static ushort GetMacroTemplateSectionSize(DatabaseService dbService, LogicChain macro)
        {
            return (ushort)(GetMacroTemplateSize(dbService, macro) + 3);//Обертка для макрошаблона
        }
        #endregion

        #region запись в поток
        /// <summary>
        /// Writes the fixed head of a tag record: marker 241, body size from GetTagSize, unit type
        /// number, structure number, tag ID, maximum instance count, and UserType for macro tags.
        /// Template properties 1 and 2 supply the structure number and the maximum instance count.
        /// </summary>
        private static void CommonPartBinWrite(DatabaseService dbService, BinaryWriter bw, GenericTag tag, LogicChain chain)
        {
            bw.Write((byte)241);//обертка для тэга
            bw.Write(GetTagSize(dbService, tag, chain));
            bw.Write((byte)tag.UnitType.Num);
            //пытаемся получить тип структуры из базы тегов
            Constant StructNum = chain.Constants.Find(a => a.Tag.Equals(tag) && (a.TemplProperty.Num == 1));
            Constant MaxInstanceCount = chain.Constants.Find(a => a.Tag.Equals(tag) && (a.TemplProperty.Num == 2));
            if (StructNum != null) //если есть в БД, то пишем
                bw.Write(Convert.ToByte(StructNum.Value));
            else //если нет, то берём номер структуры у владельца
            {
                // Runs when the tag has no structure number of its own. The loop climbs owners
                // while the current tag's unit type is dependent. At each owner that has a number
                // it overwrites target_num, so the farthest such owner reached wins. Example: tag
                // → owner A with 5, A dependent → owner B with 7, B not dependent: 7 is written.
                // With no owner and no number found, 0 is written.
                byte target_num = 0;
                GenericTag iTag = tag;
                while (dbService.CheckDependUnitType(iTag.UnitType))
                {
                    iTag = dbService.GetOwnerTag(chain, iTag);
                    if (iTag == null)
                        break;

                    Constant Num = chain.Constants.Find(a => a.Tag.Equals(iTag) && (a.TemplProperty.Num == 1));
                    if (Num != null)
                        target_num = Convert.ToByte(Num.Value);
                }
                bw.Write(target_num);
            }
            bw.Write(tag.ID);
            // A missing maximum instance count is written as ushort 0.
            if(MaxInstanceCount != null)
                bw.Write(Convert.ToUInt16(MaxInstanceCount.Value));
            else
                bw.Write((ushort)0);
            if (tag.UnitType.Num == TemplTagType.MACRO_TAG)
            {
                bw.Write((tag.UnitType as TemplMacroTagType).UserType);
            }
        }

        /// <summary>
        /// Writes one full tag record: the fixed head, then the constants numbered above 2 in Num
        /// order. A missing constant is written as a zero of its type, so the record still has the
        /// length GetTagSize counted. Constant types absent from the switch are neither written nor
        /// counted.
        /// </summary>
        private static void TagBinSerialize(DatabaseService dbService, GenericTag tag, LogicChain chain, Stream stream)
        {
            // The writer is left undisposed: disposing a BinaryWriter built this way would close
            // the stream that later writes still need.
            BinaryWriter bw = new BinaryWriter(stream);
            CommonPartBinWrite(dbService, bw, tag, chain);
            tag.UnitType.TemplConstants.Sort((a, b) => a.Num.CompareTo(b.Num));
            foreach (TemplConstant tc in tag.UnitType.TemplConstants)
            {
                if (tc.Num > 2 ) //номер структуры и количество экземпляров уже записаны
                {
                    Constant cnst = chain.Constants.Find(x => x.Tag.Equals(tag) && x.TemplProperty.Equals(tc));
                    switch (tc.ConstantType.ConstantType)
                    {
                        case ConstantTypes.Byte: if (cnst != null) bw.Write(Convert.ToByte(cnst.Value)); else bw.Write((byte)0); break;
                        case ConstantTypes.Float: if (cnst != null) bw.Write(Convert.ToSingle(cnst.Value)); else bw.Write((float)0); break;
                        case ConstantTypes.Int32:   if (cnst != null) bw.Write(Convert.ToInt32(cnst.Value)); else bw.Write(0); break;
                        case ConstantTypes.UInt32:  if (cnst != null) bw.Write(Convert.ToUInt32(cnst.Value)); else bw.Write(0); break;
                        case ConstantTypes.UInt16:  if (cnst != null) bw.Write(Convert.ToUInt16(cnst.Value)); else bw.Write((ushort)0); break;
                        case ConstantTypes.Int16:   if (cnst != null) bw.Write(Convert.ToInt16(cnst.Value)); else bw.Write((short)0); break;
                        case ConstantTypes.ValueType: if (cnst != null) bw.Write(Convert.ToByte(cnst.Value)); else bw.Write((byte)0); break;
                        case ConstantTypes.Bool: if (cnst != null) bw.Write(Convert.ToByte(cnst.Value)); else bw.Write((byte)0); break;
                        case ConstantTypes.String:
                            if (cnst != null)
                            {
                                ViewCtrlItem vci = dbService.GetPropertyViewCtrl(cnst.TemplProperty);
                                ViewFileRefCmdItem vfile = null;
                                if(vci != null)
                                {
                                    vfile = vci.HasFileRefCmdItem();
                                }
                                if ((vfile != null) && vfile.FileType.Equals("BL"))
                                {
                                    using FileStream fs = new FileStream(Convert.ToString(cnst.Value), FileMode.Open, FileAccess.Read);
                                    int len = (int)fs.Length;
                                    BinaryReader br = new BinaryReader(fs);
                                    // len fits the ushort prefix because GetTagSize has already
                                    // rejected lengths over 32767.
                                    if (len == 0)
                                    {
                                        bw.Write((ushort)0);
                                    }
                                    else
                                    {
                                        bw.Write((ushort)len);
                                        bw.Write(br.ReadBytes(len));
                                    }
                                    fs.Close();
                                }
                                else
                                {
                                    char[] str = Convert.ToString(cnst.Value).ToCharArray();
                                    int strLen = Encoding.UTF8.GetByteCount(str);
                                    if (strLen == 0)
                                    {
                                        bw.Write((ushort)0);
                                    }
                                    else
                                    {
                                        // The prefix includes the terminator. For "ab" the prefix
                                        // is 3, followed by 2 bytes through the writer's default
                                        // UTF-8 encoding, then the 0 byte.
                                        bw.Write((ushort)(strLen + 1));
                                        bw.Write(str);
                                        bw.Write((byte)0);
                                    }
                                }
                            }
                            else
                            {
                                bw.Write((ushort)0); //Запись нулевого размера как признак констатнты типа string_t
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one association section: marker 243, size byte 11, then the association's ID, the
        /// source and destination IDs with their output and input numbers as single bytes, the
        /// preparation flags and the quality mask.
        /// </summary>
        private static void AssociationBinSerialize(Association conn, Stream stream)
        {
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write((byte)243);
            bw.Write(GetConnectionSize());
            bw.Write(conn.ID);
            bw.Write(conn.Source.ID);
            bw.Write((byte)conn.SrcOut.Num);
            bw.Write(conn.Destination.ID);
            bw.Write((byte)conn.DstIn.Num);
            bw.Write(conn.PrepFlags);
            bw.Write(conn.QualityMask);
        }

        private static void ParameterBinSerialize(Parameter parm, Stream stream)
        {
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write((byte)245);
            bw.Write(GetParameterSize());
            bw.Write(parm.ID);
            bw.Write(parm.Tag.ID);
            bw.Write((byte)parm.TemplProperty.Num);
            // The data type byte tells a reader how to decode the 4-byte value that follows: Float
            // as a single, Integer as a signed int, any other type as a uint.
            bw.Write((byte)parm.Value.DataType);
            switch(parm.Value.DataType)
            {
                case ValueTypes.Float: bw.Write(Convert.ToSingle(parm.Value)); break;
                case ValueTypes.Integer: bw.Write(Convert.ToInt32(parm.Value)); break;
                default: bw.Write(Convert.ToUInt32(parm.Value)); break;
            }
        }

        /// <summary>
        /// Writes one macro template: marker 247, size, UserType, then the tag (240), association
        /// (242) and parameter (244) sections, each with its ushort size. Every size is computed
        /// before any tag is written, so the output is only consistent if GetTagSize matches
        /// TagBinSerialize.
        /// </summary>
        private static void MacroTemplateBinSerialize(DatabaseService dbService, LogicChain macro, Stream stream)
        {
            BinaryWriter bw = new BinaryWriter(stream);
            ushort tagSectionSize = (ushort)macro.Tags.Sum(a => GetTagSectionSize(dbService, a, macro));
            ushort assocSectionSize = (ushort)macro.Associations.Sum(a => GetConnectionSectionSize());
            ushort paramSectionSize = (ushort)macro.Parameters.Sum(a => GetParameterSectionSize());
            ushort macroSize = GetMacroTemplateSize(dbService, macro);
            bw.Write((byte)247);
            bw.Write(macroSize);
            bw.Write((macro.MacroTagType as TemplMacroTagType).UserType);
            bw.Write((byte)240);
            bw.Write(tagSectionSize);
            // Sorting reorders macro.Tags in place. The sizes above are plain sums, so computing
            // them before the sort gives the same result.
            macro.Tags.Sort(new TagOrderComrarer());
            macro.Tags.ForEach(a => TagBinSerialize(dbService, a, macro, stream));
            bw.Write((byte)242);
            bw.Write(assocSectionSize);
            macro.Associations.ForEach(a => AssociationBinSerialize(a, stream));
            bw.Write((byte)244);
            bw.Write(paramSectionSize);
            macro.Parameters.ForEach(a => ParameterBinSerialize(a, stream));
        }
        #endregion
        #endregion
        #endregion
        #region public
        #region интерфейс
        //получить бинарный формат проекта
        public static Stream BinSerialize(Guid UniqueId, uint VersionId, string ProjectName, DataRepository repository)
        {
            // When the main chain has no tags, the method returns an empty stream at position 0
            // with no header, even if macro groups exist.
            MemoryStream mem = new MemoryStream();
            DatabaseService dbSrvc = new DatabaseService(repository);
            //если ничего нет, то и ничего не надо
            if (!repository.MainChain.Tags.Any())
                return mem;
            BinaryWriter bw = new BinaryWriter(mem);
            //Запись заголовка
            bw.Write(16733605u);
            // Skips 8 bytes after the leading uint. They are filled in at the end with the header
            // size and the project size.
            bw.Seek(8, SeekOrigin.Current);
            bw.Write(UniqueId.ToByteArray());
            bw.Write(VersionId);
            char[] str = ProjectName.ToCharArray();
            int strLen = Encoding.UTF8.GetByteCount(str);
            if (strLen == 0)
            {
                bw.Write((ushort)0);
            }
            else
            {
                bw.Write((ushort)(strLen + 1));
                bw.Write(str);
                bw.Write((byte)0);
            }
            bw.Write(repository.DeviceInfo.Version);
            str = repository.DeviceInfo.DeviceType.ToCharArray();
            int typeLen = Encoding.UTF8.GetByteCount(str);
            if (typeLen == 0)
            {
                bw.Write((ushort)0);
            }
            else
            {
                bw.Write((ushort)(typeLen + 1));
                bw.Write(str);
                bw.Write((byte)0);
            }
            // Must mirror the header fields written above: 16 bytes of Guid, version uint, name
            // length ushort, name bytes plus terminator, device version, type length ushort, type
            // bytes plus terminator. An empty name is written without a terminator.
            int HeaderSize = UniqueId.ToByteArray().Length + sizeof(uint) + sizeof(ushort) + strLen + (strLen == 0 ? 0 : 1) +
                            sizeof(uint) + sizeof(ushort) + typeLen + 1;
            //запись макрошаблонов
            if (repository.MacroGroups.Any())
            {
                // Written only when macro groups exist: marker 246, then the ushort total of all
                // macro template sections, followed by each template.
                bw.Write((byte)246);
                ushort macroBlockSize = (ushort)repository.MacroGroups.Sum(a => GetMacroTemplateSectionSize(dbSrvc, a));
                bw.Write(macroBlockSize);
                repository.MacroGroups.ForEach(a => MacroTemplateBinSerialize(dbSrvc, a, mem));
            }
            //запись основного
            //запись тегов
            bw.Write((byte)240);
            // The main chain sections use the same markers and framing as the sections inside a
            // macro template, with no wrapper around them.
            ushort tagsBlockSize = (ushort)repository.MainChain.Tags.Sum(a => GetTagSectionSize(dbSrvc, a, repository.MainChain));
            bw.Write(tagsBlockSize);
            repository.MainChain.Tags.Sort(new TagOrderComrarer());
            repository.MainChain.Tags.ForEach(a => TagBinSerialize(dbSrvc, a, repository.MainChain, mem));
            //запись связей
            bw.Write((byte)242);
            ushort AssocBlockSize = (ushort)repository.MainChain.Associations.Sum(a => GetConnectionSectionSize()); 
            bw.Write(AssocBlockSize);
            repository.MainChain.Associations.ForEach(a => AssociationBinSerialize(a, mem));
            //запись параметров
            bw.Write((byte)244);
            ushort parmBlockSize = (ushort)repository.MainChain.Parameters.Sum(a => GetParameterSectionSize());
            bw.Write(parmBlockSize);
            repository.MainChain.Parameters.ForEach(a => ParameterBinSerialize(a, mem));
            // The 12 covers the leading uint and the two reserved uints, so ProjectSize counts
            // everything after the header, macro block included. Example: with name "ab" and type
            // "X1", the HeaderSize formula gives 16+4+2+3+4+2+3 = 34, and a stream ending at 146
            // gives 146−12−34 = 100.
            uint ProjectSize = (uint)(mem.Position - 12 - HeaderSize);
            // Overwrites the 8 reserved bytes. The stream is returned at position 12, not 0, so a
            // reader must rewind it first.
            bw.Seek(4, SeekOrigin.Begin);
            bw.Write((uint)HeaderSize);
            bw.Write(ProjectSize);

            return mem;
        }
        #endregion
        #endregion
    }
}
