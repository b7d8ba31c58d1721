/*
 * Keeps one DataRepository of logic chains, plus a template service built over the repository's
 * template, and answers the editor's questions about that data. The main chain and each
 * macro-group chain carry their own tag, association, constant, character and parameter lists,
 * with a last-ID counter per kind. The Generate methods advance those counters and the Release
 * methods step them back. Creation, deletion and connection checks read template view controls
 * through the template service: singleton, instance limit, group, impure, read-only, bit-mask,
 * min, max, enum and type-ref attributes. Value checks either log through an ILogService and
 * return null or false, or throw when no log is supplied.
 */
using System;
using System.Linq;
using IxmeDex.Core;
using IxmeDex.DbAccess.Culture;

namespace IxmeDex.DbAccess
{
    #region [DatabaseService] Class

    /// <summary>
    /// Methods read and change the shared Data repository directly, and no method here takes a
    /// lock.
    /// </summary>
    public class DatabaseService
    {
        #region Data Field

        /// <summary>
        /// Every chain-level check works against this repository: MainChain, MacroGroups,
        /// DeviceInfo and Template are all reached through it. The readonly field keeps the same
        /// repository for the service's lifetime.
        /// </summary>
        public readonly DataRepository Data;

        #endregion Data Field

        #region Template Database Field

        /// <summary>
        /// Looks up view controls, enum items and unit types per template entity. Each constructor
        /// sets it up once from Data.Template, right after Data is assigned.
        /// </summary>
        private TemplDatabaseService templDBSrvc;

        /// <summary>
        /// Upper bound for generated IDs of every object kind. A Check method throws once that
        /// kind's counter has reached 65535, so the largest ID a Generate method can hand out is
        /// 65535 itself.
        /// </summary>
        private const ushort MAX_DB_OBJECT_ID = ushort.MaxValue;

        #endregion Template Database Field

        #region Constructors

        /// <summary>
        /// Builds a fresh, empty repository through CreateRepository and attaches the given device
        /// info and template. Both arguments are required, and a null one throws before the
        /// template service is created.
        /// </summary>
        public DatabaseService(DeviceInfoCfg DeviceInfo, TemplDataRepository TemplateData)
        {
            Data = CreateRepository();
            Data.DeviceInfo = DeviceInfo ?? throw new ArgumentNullException(nameof(DeviceInfo));
            Data.Template = TemplateData ?? throw new ArgumentNullException(nameof(TemplateData));
            templDBSrvc = new TemplDatabaseService();
            templDBSrvc.SetTemplDataRepository(Data.Template);
        }

        /// <summary>
        /// Wraps an existing repository whose chains and counters may already be filled. Only the
        /// repository itself is null-checked, and its Template is handed to the template service as
        /// is.
        /// </summary>
        public DatabaseService(DataRepository dataRepository)
        {
            Data = dataRepository ?? throw new ArgumentNullException(nameof(dataRepository));
            templDBSrvc = new TemplDatabaseService();
            templDBSrvc.SetTemplDataRepository(Data.Template);
        }

        #endregion Constructors

        #region Methods IO

        /// <summary>
        /// Returns a chain with five empty lists and all last-ID counters at 0. A counter at 0
        /// later tells the matching Check method to rebuild it from that list's IDs.
        /// </summary>
        public static LogicChain CreateLogicChain()
        {
            return new LogicChain
            {
                Associations = new System.Collections.Generic.List<Association>(),
                Characters = new System.Collections.Generic.List<Character>(),
                Constants = new System.Collections.Generic.List<Constant>(),
                Parameters = new System.Collections.Generic.List<Parameter>(),
                Tags = new System.Collections.Generic.List<GenericTag>(),
                LastAssociationID = 0,
                LastCharacterID = 0,
                LastConstantID = 0,
                LastParameterID = 0,
                LastTagID = 0
            };
        }

        /// <summary>
        /// Empties the five lists and zeroes the counters in place, so any other holder of a
        /// reference to this chain sees the cleared state. MacroTagType is not touched here.
        /// </summary>
        public static void ClearLogicChain(LogicChain logicChain)
        {
            logicChain.Associations.Clear();
            logicChain.Characters.Clear();
            logicChain.Constants.Clear();
            logicChain.Parameters.Clear();
            logicChain.Tags.Clear();
            logicChain.LastAssociationID = 0;
            logicChain.LastCharacterID = 0;
            logicChain.LastConstantID = 0;
            logicChain.LastParameterID = 0;
            logicChain.LastTagID = 0;
        }

        /// <summary>
        /// The new repository has an empty main chain and no macro groups. DeviceInfo and Template
        /// are not set here, so callers such as the first constructor must assign them.
        /// </summary>
        public static DataRepository CreateRepository()
        {
            return new DataRepository
            {
                MainChain = CreateLogicChain(),
                MacroGroups = new System.Collections.Generic.List<LogicChain>()
            };
        }

        /// <summary>
        /// Returns one more than the highest Order among the chain's tags, or 1 for an empty chain.
        /// For example, orders 1, 3 and 7 give 8; gaps are kept, not filled.
        /// </summary>
        public ushort GenerateNewOrder(LogicChain logicChain)
        {
            if (logicChain == null)
            {
                throw new ArgumentNullException(nameof(logicChain));
            }

            if (logicChain.Tags.Count == 0)
            {
                return 1;
            }

            return (ushort) (logicChain.Tags.Max(a => a.Order) + 1);
        }

        /// <summary>
        /// Renumbers each tag's Order to its 1-based position in the Tags list, so after removals
        /// the orders become 1..n with no gaps. The list order itself is not changed here.
        /// CheckGenerateTagID sorts this same list by ID, which changes what a later renumbering
        /// produces.
        /// </summary>
        public void ReorderChain(LogicChain logicChain)
        {
            if (logicChain == null)
            {
                throw new ArgumentNullException(nameof(logicChain));
            }

            // IndexOf searches by equality, so the position used is that of the first list entry
            // equal to the tag.
            logicChain.Tags.ForEach(a => { a.Order = (ushort) (logicChain.Tags.IndexOf(a) + 1); });
        }

        /// <summary>
        /// Makes LastTagID usable before an increment. A counter of 0 while tags exist means it was
        /// never set, for example after loading a chain, so the counter is rebuilt from the last
        /// element's ID after sorting. Afterwards it refuses to go past MAX_DB_OBJECT_ID. An empty
        /// chain keeps 0, so its first generated ID is 1.
        /// </summary>
        public void CheckGenerateTagID(LogicChain logicChain)
        {
            if (logicChain.Tags.Count > 0 && logicChain.LastTagID == 0)
            {
                // This sort reorders the chain's own Tags list, which also changes the positions
                // ReorderChain numbers from.
                logicChain.Tags.Sort(new TagIDComparer());
                logicChain.LastTagID = logicChain.Tags.Last().ID;
            }

            // Runs before the increment in GenerateTagID. A counter of 65534 still yields 65535,
            // while a counter of 65535 throws here and is left unchanged.
            if (logicChain.LastTagID >= MAX_DB_OBJECT_ID)
            {
                throw new DatabaseGenerationIDExeption(Strings.TagIDLimit);
            }
        }

        /// <summary>
        /// Reserves the next tag ID by advancing the chain's own counter and returning the new
        /// value. Each chain counts separately, so two chains can hand out the same number.
        /// </summary>
        public ushort GenerateTagID(LogicChain logicChain)
        {
            if (logicChain == null)
            {
                throw new ArgumentNullException(nameof(logicChain));
            }

            CheckGenerateTagID(logicChain);
            // The counter only grows here, so IDs freed by deleting tags are not reused unless
            // ReleaseLastTagID steps the counter back.
            logicChain.LastTagID++;
            return logicChain.LastTagID;
        }

        /// <summary>
        /// Steps the counter back by one without checking which ID is released, so it only undoes
        /// the most recent GenerateTagID on this chain. The next call then hands out the same
        /// number again.
        /// </summary>
        public void ReleaseLastTagID(LogicChain logicChain)
        {
            logicChain.LastTagID--;
        }

        /// <summary>
        /// Same rebuild-then-limit rule as CheckGenerateTagID, for associations and
        /// LastAssociationID. When the counter is 0, it also sorts the Associations list in place
        /// with AssociationIDComparer.
        /// </summary>
        public void CheckGenerateAssociationID(LogicChain logicChain)
        {
            if (logicChain.Associations.Count > 0 && logicChain.LastAssociationID == 0)
            {
                logicChain.Associations.Sort(new AssociationIDComparer());
                logicChain.LastAssociationID = logicChain.Associations.Last().ID;
            }

            if (logicChain.LastAssociationID >= MAX_DB_OBJECT_ID)
            {
                throw new DatabaseGenerationIDExeption(Strings.AssociationIDLimit);
            }
        }

        /// <summary>
        /// The counter is advanced only after the check, so with LastAssociationID at 41 the call
        /// returns 42 and stores 42.
        /// </summary>
        public ushort GenerateAssociationID(LogicChain logicChain)
        {
            if (logicChain == null)
            {
                throw new ArgumentNullException(nameof(logicChain));
            }

            CheckGenerateAssociationID(logicChain);
            logicChain.LastAssociationID++;
            return logicChain.LastAssociationID;
        }

        /// <summary>
        /// Decrements LastAssociationID without any check, undoing only the most recent association
        /// ID of this chain.
        /// </summary>
        public void ReleaseLastAssociationID(LogicChain logicChain)
        {
            logicChain.LastAssociationID--;
        }

        /// <summary>
        /// Rebuild-then-limit rule for LastConstantID. It sorts the Constants list in place with
        /// ConstantIDComparer when the counter is 0 and constants exist.
        /// </summary>
        public void CheckGenerateConstantID(LogicChain logicChain)
        {
            if (logicChain.Constants.Count > 0 && logicChain.LastConstantID == 0)
            {
                logicChain.Constants.Sort(new ConstantIDComparer());
                logicChain.LastConstantID = logicChain.Constants.Last().ID;
            }

            if (logicChain.LastConstantID >= MAX_DB_OBJECT_ID)
            {
                throw new DatabaseGenerationIDExeption(Strings.ConstantIDLimit);
            }
        }

        /// <summary>
        /// Returns the next constant ID for this chain after the check. An empty chain with its
        /// counter at 0 gives 1.
        /// </summary>
        public ushort GenerateConstantID(LogicChain logicChain)
        {
            if (logicChain == null)
            {
                throw new ArgumentNullException(nameof(logicChain));
            }

            CheckGenerateConstantID(logicChain);
            logicChain.LastConstantID++;
            return logicChain.LastConstantID;
        }

        /// <summary>
        /// Decrements LastConstantID without any check, so it pairs with the single
        /// GenerateConstantID call it undoes.
        /// </summary>
        public void ReleaseLastConstantID(LogicChain logicChain)
        {
            logicChain.LastConstantID--;
        }

        /// <summary>
        /// Rebuild-then-limit rule for LastCharacterID. The Characters list is sorted in place with
        /// CharacterIDComparer when the counter still reads 0.
        /// </summary>
        public void CheckGenerateCharacterID(LogicChain logicChain)
        {
            if (logicChain.Characters.Count > 0 && logicChain.LastCharacterID == 0)
            {
                logicChain.Characters.Sort(new CharacterIDComparer());
                logicChain.LastCharacterID = logicChain.Characters.Last().ID;
            }

            if (logicChain.LastCharacterID >= MAX_DB_OBJECT_ID)
            {
                throw new DatabaseGenerationIDExeption(Strings.CharacterIDLimit);
            }
        }

        /// <summary>
        /// Returns the next character ID. The limit test runs first, so a counter already at 65535
        /// throws and nothing is advanced.
        /// </summary>
        public ushort GenerateCharacterID(LogicChain logicChain)
        {
            if (logicChain == null)
            {
                throw new ArgumentNullException(nameof(logicChain));
            }

            CheckGenerateCharacterID(logicChain);
            logicChain.LastCharacterID++;
            return logicChain.LastCharacterID;
        }

        /// <summary>
        /// Decrements LastCharacterID without any check, reversing one GenerateCharacterID.
        /// </summary>
        public void ReleaseLastCharacterID(LogicChain logicChain)
        {
            logicChain.LastCharacterID--;
        }

        /// <summary>
        /// Rebuild-then-limit rule for LastParameterID. It sorts Parameters in place with
        /// ParameterIDComparer when the counter is 0 and parameters exist.
        /// </summary>
        public void CheckGenerateParameterID(LogicChain logicChain)
        {
            if (logicChain.Parameters.Count > 0 && logicChain.LastParameterID == 0)
            {
                logicChain.Parameters.Sort(new ParameterIDComparer());
                logicChain.LastParameterID = logicChain.Parameters.Last().ID;
            }

            if (logicChain.LastParameterID >= MAX_DB_OBJECT_ID)
            {
                throw new DatabaseGenerationIDExeption(Strings.ParamIDLimit);
            }
        }

        /// <summary>
        /// Returns the next parameter ID for this chain. For example, an empty chain gives 1, and a
        /// counter holding 7 gives 8.
        /// </summary>
        public ushort GenerateParameterID(LogicChain logicChain)
        {
            if (logicChain == null)
            {
                throw new ArgumentNullException(nameof(logicChain));
            }

            CheckGenerateParameterID(logicChain);
            logicChain.LastParameterID++;
            return logicChain.LastParameterID;
        }

        /// <summary>
        /// Decrements LastParameterID without any check, reversing one GenerateParameterID.
        /// </summary>
        public void ReleaseLastParameterID(LogicChain logicChain)
        {
            logicChain.LastParameterID--;
        }

        #endregion Methods IO

        #region Methods Tags

        /// <summary>
        /// Reports whether placing macro type macroTag into logicChain would make a macro contain
        /// itself. It fails at once if the chain being edited is that macro. Otherwise it finds the
        /// macro group whose type is macroTag and recurses into every macro tag inside it. Example:
        /// editing macro A and adding B, where B holds C and C holds A, recurses into B, then C,
        /// and stops at A. A chain without a macro type gives false at once.
        /// </summary>
        private bool CheckMarcoLoop(TemplTagType macroTag, LogicChain logicChain,
                                    IDataOperationReasonFailure messageFailure)
        {
            if (logicChain.MacroTagType == null)
            {
                return false;
            }

            // Every recursive call compares against the chain being edited, not the group
            // currently visited. The search therefore looks for a path that leads back to
            // logicChain's own macro.
            if (logicChain.MacroTagType.Equals(macroTag))
            {
                messageFailure?.SetReason(String.Format(Strings.MacroLogicalLoop, logicChain.MacroTagType.Label));
                return true;
            }

            // Only tags whose unit type number is MACRO_TAG are followed. Each one's UnitType
            // becomes the next macro type to look up.
            var macrotags = Data.MacroGroups.Find(a => a.MacroTagType.Equals(macroTag))
                                .Tags.FindAll(a => a.UnitType.Num == TemplTagType.MACRO_TAG);
            foreach (var tag in macrotags)
            {
                if (CheckMarcoLoop(tag.UnitType, logicChain, messageFailure))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Decides whether a tag of tagType may be added to logicChain. The checks run in order: a
        /// singleton view attribute when such a tag already exists, then an instance-maximum
        /// attribute, then the main-chain or macro-chain type rules. The first two failures return
        /// at once with their own reason. A type-rule failure ends with DocumPartUsedError.
        /// messageFailure may be null, and then only the result is returned.
        /// </summary>
        public bool CanCreateTag(LogicChain logicChain, TemplTagType tagType,
                                 IDataOperationReasonFailure messageFailure)
        {
            if (logicChain == null)
            {
                throw new ArgumentNullException(nameof(logicChain));
            }

            // The view control is found by OwnerTempl in the template's ViewCtrls. Without such a
            // control, neither count limit applies.
            var templViewTag = Data.Template.ViewCtrls.Find(a => a.OwnerTempl.Equals(tagType));
            if (templViewTag != null && templViewTag.HasSingletonAttribute() != null
                                     && logicChain.Tags.Find(a => a.UnitType.Equals(tagType)) != null)
            {
                messageFailure?.SetReason(String.Format(Strings.TagSingletonError, tagType.Label));
                return false;
            }

            if (templViewTag != null && templViewTag.HasInstanceMaxAttribute() != null)
            {
                var viewMaxItem = templViewTag.HasInstanceMaxAttribute();
                var sameTags = logicChain.Tags.FindAll(a => a.UnitType.Equals(tagType));
                // The limit is read from the attribute's Val. For Val 2 with two existing tags of
                // the same type, the count 2 is not below 2, so a third tag is refused.
                if (sameTags.Count >= Convert.ToInt32(viewMaxItem.Val))
                {
                    messageFailure?.SetReason(String.Format(Strings.TagInstanceMaxError,
                                                            viewMaxItem.Val, tagType.Label));
                    return false;
                }
            }

            // A chain without a macro type is the main chain; a chain with one is a macro group
            // being edited.
            bool can_create = true;
            if (logicChain.MacroTagType == null)
            {
                can_create = CheckForMainChain(tagType, logicChain, messageFailure);
            }
            else
            {
                can_create = CheckForMacroChain(tagType, logicChain, messageFailure);
            }

            // SetReason is called here again, after any reason CheckMarcoLoop may already have
            // given.
            if (!can_create)
            {
                messageFailure?.SetReason(String.Format(Strings.DocumPartUsedError, tagType.Label));
            }

            return can_create;
        }

        /// <summary>
        /// Decides whether tag can be removed from logicChain. Associations listed in del_conns are
        /// already marked for removal and do not count against it. Macro input and output tags are
        /// also refused while any chain in the repository still connects to the matching input or
        /// output of this macro type. With a log, every reason is written as a warning and all
        /// checks run. Without a log, the method returns at the first refusal.
        /// </summary>
        public bool CanDeleteTag(LogicChain logicChain, GenericTag tag,
                                 System.Collections.Generic.List<Association> del_conns, ILogService log)
        {
            bool can_del = true;
            // [ 1] - Присутствует связь у удаляемого тэга и его связь не была помечена для удаления
            if (logicChain.Associations
                          .FindAll(a => a.Source.Equals(tag) || a.Destination.Equals(tag))
                          .Any(conn => !del_conns.Contains(conn)))
            {
                if (log != null)
                {
                    log.Warning(this,
                                String.Format(Strings.TagHasAccociation,
                                              tag.UnitType.Label, tag.ID), tag);
                }

                can_del = false;
            }

            // Without a log there is no one to report further reasons to, so once the tag is
            // refused the remaining macro checks are skipped.
            if (log == null && !can_del)
            {
                return can_del;
            }
            //----------------------------------------------------------------------------------------------
            // Проверяем наличие в макрошаблоне вспомогательных констант к входу/выходу
            //101 - Макрошаблон [Вход], 102 - Макрошаблонн [Выход]
            if (tag.UnitType.Num == TemplTagType.MACRO_INPUT)
            {
                // The tag's constant numbered 10 holds the macro input number the tag stands for.
                // Without that constant, the input checks are skipped.
                var num_in = logicChain.Constants.Find(a => a.Tag.Equals(tag) && a.TemplProperty.Num == 10);
                if (num_in != null)
                {
                    // The stored value is converted to ushort and matched against the Num of the
                    // macro type's inputs. BuildMacroTemplateInputs numbers those inputs from
                    // MACRO_POINT_MIN to MACRO_POINT_MAX.
                    TemplInput templ_in = logicChain.MacroTagType.TemplInputs.Find(a => a.Num == Convert.ToUInt16(num_in.Value));
                    if (templ_in != null)
                    {
                        // Looks in the main chain for associations that end at a tag of this macro
                        // type on that same input. Any such link blocks deletion.
                        if (Data.MainChain.Associations.FindAll(a => a.Destination.UnitType.Equals(logicChain.MacroTagType)
                                                                   && a.DstIn.Equals(templ_in)).Count > 0)
                        {
                            if (log != null)
                            {
                                log.Warning(this,
                                            String.Format(Strings.MacroInConnectMainChain,
                                                          templ_in.Num), tag);
                            }

                            can_del = false;
                        }

                        if (log == null && !can_del)
                        {
                            return can_del;
                        }

                        // Each macro group is scanned too, since a macro tag can sit inside
                        // another macro. With a log, every matching group adds its own warning.
                        foreach (var grpup in Data.MacroGroups)
                        {
                            if (grpup.Associations.FindAll(a => a.Destination.UnitType.Equals(logicChain.MacroTagType)
                                                              && a.DstIn.Equals(templ_in)).Count > 0)
                            {
                                if (log != null)
                                {
                                    log.Warning(this,
                                                Strings.MacroInConnectMacroTemplate,
                                                tag);
                                }

                                can_del = false;
                                // Without a log, one matching group is enough, so the scan stops.
                                if (log == null)
                                {
                                    break;
                                }
                            }
                        }

                        if (log == null && !can_del)
                        {
                            return can_del;
                        }
                    }
                }
            }

            // Mirror of the input case for macro output tags. The constant numbered 10 selects the
            // output, and associations that start at a tag of this macro type from that output
            // block deletion.
            if (tag.UnitType.Num == TemplTagType.MACRO_OUTPUT)
            {
                var num_out = logicChain.Constants.Find(a => a.Tag.Equals(tag) && a.TemplProperty.Num == 10);
                if (num_out != null)
                {
                    TemplOutput templ_out = logicChain.MacroTagType.TemplOutputs.Find(a => a.Num == Convert.ToUInt16(num_out.Value));
                    if (templ_out != null)
                    {
                        // Main-chain links are matched on Source and SrcOut here, because the
                        // macro's output is the starting end of these associations.
                        if (Data.MainChain.Associations.FindAll(a => a.Source.UnitType.Equals(logicChain.MacroTagType)
                                                                   && a.SrcOut.Equals(templ_out)).Count > 0)
                        {
                            if (log != null)
                            {
                                log.Warning(this,
                                            String.Format(Strings.MacroOutConnectMainChain,
                                                          templ_out.Num), tag);
                            }

                            can_del = false;
                        }

                        if (log == null && !can_del)
                        {
                            return can_del;
                        }

                        foreach (var group in Data.MacroGroups)
                        {
                            if (group.Associations.FindAll(a => a.Source.UnitType.Equals(logicChain.MacroTagType)
                                                               && a.SrcOut.Equals(templ_out)).Count > 0)
                            {
                                if (log != null)
                                {
                                    log.Warning(this,
                                                Strings.MacroOutConnectMacroTemplate,
                                                tag);
                                }

                                can_del = false;
                                if (log == null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return can_del;
        }

        #endregion Methods Tags

        #region Methods Associations

        /// <summary>
        /// Accepts every association; none of the arguments is read.
        /// </summary>
        public bool CanDeleteAssociation(LogicChain logicChain, Association association, ILogService log)
        {
            return true;
        }
        #endregion Methods Associations

        #region Methods Availible

        /// <summary>
        /// A type may be placed inside a macro unless its view control carries an impure-type item.
        /// A type without a view control is allowed.
        /// </summary>
        private bool IsAllowMacroUsed(TemplTagType templTag)
        {
            ViewCtrlItem templ_view = templDBSrvc.GetViewCtrl(templTag);
            
            return templ_view == null || templ_view.HasImpureTypeItem() == null;
        }

        /// <summary>
        /// Rejects the MACRO_INPUT, MACRO_OUTPUT and MACRO_TAKT types in the main chain and accepts
        /// every other type. The chain and messageFailure arguments are not read.
        /// </summary>
        public bool CheckForMainChain(TemplTagType tagType, LogicChain logicChain,
                                      IDataOperationReasonFailure messageFailure)
        {
            return tagType.Num != TemplTagType.MACRO_INPUT && tagType.Num != TemplTagType.MACRO_OUTPUT && tagType.Num != TemplTagType.MACRO_TAKT;
        }

        /// <summary>
        /// Inside a macro, a macro tag is accepted only if it would not create a loop, and
        /// CheckMarcoLoop may set a reason when it would. Every type must also pass
        /// IsAllowMacroUsed. MACRO_INPUT, MACRO_OUTPUT and MACRO_TAKT are not excluded here.
        /// </summary>
        public bool CheckForMacroChain(TemplTagType tagType, LogicChain logicChain,
                                       IDataOperationReasonFailure messageFailure)
        {
           return (tagType.Num != TemplTagType.MACRO_TAG || (tagType.Num == TemplTagType.MACRO_TAG
                                          && !CheckMarcoLoop(tagType, logicChain, messageFailure))) && IsAllowMacroUsed(tagType);
        }
        
        /// <summary>
        /// Метод определяет доступные типы юнитов для цепи
        /// </summary>
        /// <param name="logicChain"> Цепь </param>
        /// <param name="log"> Сервис логгирования </param>
        /// <returns>Коллекция доступных типов юнитов</returns>
        public System.Collections.Generic.List<TemplTagType> GetAvaibleTagTypes(LogicChain logicChain, ILogService log)
        {
            // Filters the full template type list with the same chain-kind rule CanCreateTag
            // applies. A null failure sink is passed, so no reasons are recorded. Singleton and
            // instance limits are not considered.
            if (logicChain == null)
            {
                throw new ArgumentNullException(nameof(logicChain));
            }
            
            System.Collections.Generic.List<TemplTagType> allowed_ttypes = null;
            if (logicChain.MacroTagType == null)
            {
                allowed_ttypes = Data.Template.TemplTagTypes
                                     .Where(item => CheckForMainChain(item, logicChain, null)).ToList();
            }
            else
            {
                allowed_ttypes = Data.Template.TemplTagTypes
                                     .Where(item => CheckForMacroChain(item, logicChain, null)).ToList();
            }

            return allowed_ttypes;
        }

        //Выборка макрошаблонов для добавления
        public System.Collections.Generic.List<TemplMacroTagType> GetAvaibleMacroTagTypes()
        {
            // Picks the template types numbered MACRO_TAG and casts each with as, keeping the
            // template list's order.
            return Data.Template.TemplTagTypes
                       .Where(item => item.Num == TemplTagType.MACRO_TAG).Select(item => item as TemplMacroTagType).ToList();
        }

        #endregion Methods Availible

        #region Methods Tag Property

        //Выборка свойств для тэга
        public System.Collections.Generic.List<PropertyKeyPair> GetConstants(LogicChain logicChain, GenericTag tag)
        {
            // Returns one pair per template constant of the tag's type, in template order.
            // ConnProperty holds the tag's stored Constant for that template, or null when none is
            // stored, so the caller also sees properties that are still unset.
            var templ_constants = tag.UnitType.TemplConstants;
            var tagConstants = logicChain.Constants.FindAll(a => a.Tag.Equals(tag));
            var prop_pairs = new System.Collections.Generic.List<PropertyKeyPair>();
            foreach (var item in templ_constants)
            {
                var tag_item = tagConstants.Find(a => a.TemplProperty.Equals(item));
                prop_pairs.Add(new PropertyKeyPair { TemplProperty = item, ConnProperty = tag_item});
            }

            return prop_pairs;
        }
        
        /// <summary>
        /// Same pairing as GetConstants, over the type's template characters and the chain's
        /// Character entries for this tag.
        /// </summary>
        public System.Collections.Generic.List<PropertyKeyPair> GetCharacters(LogicChain logicChain, GenericTag tag)
        {
            var templ_characters = tag.UnitType.TemplCharacters;
            var tagCharacters = logicChain.Characters.FindAll(a => a.Tag.Equals(tag));
            var prop_pairs = new System.Collections.Generic.List<PropertyKeyPair>();
            foreach (var item in templ_characters)
            {
                var tag_item = tagCharacters.Find(a => a.TemplProperty.Equals(item));
                prop_pairs.Add(new PropertyKeyPair { TemplProperty = item, ConnProperty = tag_item});
            }

            return prop_pairs;
        }

        /// <summary>
        /// Same pairing as GetConstants, over the type's template parameters and the chain's
        /// Parameter entries for this tag.
        /// </summary>
        public System.Collections.Generic.List<PropertyKeyPair> GetParameters(LogicChain logicChain, GenericTag tag)
        {
            var templ_parameters = tag.UnitType.TemplParams;
            var tagParameters = logicChain.Parameters.FindAll(a => a.Tag.Equals(tag));
            var prop_pairs = new System.Collections.Generic.List<PropertyKeyPair>();
            foreach (var item in templ_parameters)
            {
                var tag_item = tagParameters.Find(a => a.TemplProperty.Equals(item));
                prop_pairs.Add(new PropertyKeyPair { TemplProperty = item, ConnProperty = tag_item});
            }

            return prop_pairs;
        }

        /// <summary>
        /// Wraps every template input of the tag's type in a ConnectionPoint for that tag, whether
        /// it is connected or not.
        /// </summary>
        public System.Collections.Generic.List<ConnectionPoint> GetInputs(LogicChain logicChain, GenericTag tag)
        {
            return tag.UnitType.TemplInputs.Select(item => new ConnectionPoint(tag, item)).ToList();
        }
        
        /// <summary>
        /// Wraps every template output of the tag's type in a ConnectionPoint for that tag, whether
        /// it is connected or not.
        /// </summary>
        public System.Collections.Generic.List<ConnectionPoint> GetOutputs(LogicChain logicChain, GenericTag tag)
        {
            return tag.UnitType.TemplOutputs.Select(item => new ConnectionPoint(tag, item)).ToList();
        }
        
        /// <summary>
        /// Enum items are matched to the property by their OwnerTempl. A property without enums
        /// gets an empty list.
        /// </summary>
        public System.Collections.Generic.List<EnumItem> GetEnumForProperty(CustomTemplProperty templProperty)
        {
            return Data.Template.Enums.FindAll(a => a.OwnerTempl.Equals(templProperty));
        }
        
        //Преобразование значения к символьному представлению с учетом битовых масок
        public string PropertyToString(CustomTemplProperty templProperty, object propertyValue)
        {
            // A null value gives an empty string. Constants and parameters whose view control has
            // a bit-mask item are written in hexadecimal with a 0x prefix; everything else uses
            // Convert.ToString. The three kind tests are separate ifs, so a property of none of
            // the three kinds also yields the empty string.
            string result = String.Empty;
            if (propertyValue == null)
            {
                return result;
            }
            
            ViewCtrlItem templ_view = templDBSrvc.GetViewCtrl(templProperty);
            
            if (templProperty is TemplConstant)
            {
                // For constants, the requested hex width follows the constant's type: 2 digits for
                // Byte, 4 for UInt16, 8 for UInt32. Other types fall back to plain text even when
                // a bit mask is set.
                if (templ_view != null && templ_view.HasBitMask() != null)
                {
                    if (((ConstantValue) propertyValue).ConstType == ConstantTypes.Byte)
                    {
                        result = $"0x{propertyValue:X2}";
                    }
                    else if (((ConstantValue) propertyValue).ConstType == ConstantTypes.UInt16)
                    {
                        result = $"0x{propertyValue:X4}";
                    }
                    else if (((ConstantValue) propertyValue).ConstType == ConstantTypes.UInt32)
                    {
                        result = $"0x{propertyValue:X8}";
                    }
                    else
                    {
                        result = Convert.ToString(propertyValue);
                    }
                }
                else
                {
                    result = Convert.ToString(propertyValue);
                }

            }
            
            if (templProperty is TemplCharacter)
            {
                result = Convert.ToString(propertyValue);
            }
            
            if (templProperty is TemplParam)
            {
                // Parameters with a bit mask always request 8 hex digits, whatever their value
                // type.
                if (templ_view != null && templ_view.HasBitMask() != null)
                {
                    result = $"0x{propertyValue:X8}";
                }
                else
                {
                    result = Convert.ToString(propertyValue);
                }
            }
                        
            return result;
        }
        #endregion Methods Tag Property

        #region Methods Jack Connect

        /// <summary>
        /// Lets any point start a connection; neither argument is read.
        /// </summary>
        public bool CanBeginJackConnect(LogicChain logicChain, ConnectionPoint cp)
        {
            return true;
        }
        
        /// <summary>
        /// Allows a link only between exactly one Output point and one non-Output point; two
        /// Undefine points, two Outputs or two non-Outputs are refused. The non-Output point must
        /// not yet carry any association. A group point may only link to another group point, and
        /// each side's group attributes must name the other side's unit type.
        /// </summary>
        public bool CanJackConnect(LogicChain logicChain, ConnectionPoint begin_cp, ConnectionPoint end_cp)
        {
            if (begin_cp.PointType == ConnectionPointType.Undefine &&
                end_cp.PointType == ConnectionPointType.Undefine)
            {
                return false;
            }

            if (begin_cp.PointType == ConnectionPointType.Output && end_cp.PointType == ConnectionPointType.Output)
            {
                return false;
            }

            if (begin_cp.PointType != ConnectionPointType.Output && end_cp.PointType != ConnectionPointType.Output)
            {
                return false;
            }

            ConnectionPoint src = null;
            ConnectionPoint dst = null;
            // The Output point goes into dst and the other point into src. The group check below
            // casts src's template property to TemplInput and dst's to TemplOutput, which matches
            // this arrangement.
            if (begin_cp.PointType == ConnectionPointType.Output)
            {
                src = end_cp;
                dst = begin_cp;
            }
            else
            {
                src = begin_cp;
                dst = end_cp;
            }

            // Only the non-Output point is tested, so an output may feed several links while the
            // other end accepts just one.
            if (HasConnection(logicChain, src))
            {
                return false;
            }

            //Проверка групповой связи (2 запроса)
            if (IsGroupConnectionPoint(src) || IsGroupConnectionPoint(dst))
            {
                // A group point on either side requires both sides to be group points, so a mixed
                // pair is refused before the mutual check.
                if (!IsGroupConnectionPoint(src))
                {
                    return false;
                }

                if (!IsGroupConnectionPoint(dst))
                {
                    return false;
                }

                if (!CheckGroupPossibitity(src.TemplProperty as TemplInput, dst.TemplProperty as TemplOutput))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when any association of the chain uses this point, either as destination tag and
        /// input or as source tag and output. PointType is not read, so the tag and template
        /// property alone decide the match.
        /// </summary>
        public bool HasConnection(LogicChain logicChain, ConnectionPoint cp)
        {
            return logicChain.Associations.FindAll(a => a.Destination.Equals(cp.Tag) && a.DstIn.Equals(cp.TemplProperty)
                                                        || a.Source.Equals(cp.Tag) && a.SrcOut.Equals(cp.TemplProperty)).Count != 0;
        }

        /// <summary>
        /// A point counts as a group point when its template property has a view control with at
        /// least one group attribute.
        /// </summary>
        public bool IsGroupConnectionPoint(ConnectionPoint cp)
        {
            ViewCtrlItem templ_view = templDBSrvc.GetViewCtrl(cp.TemplProperty);
            if (templ_view != null && templ_view.HasGroupAttribute().Any())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Classifies an association by its source output only: it is a group association when that
        /// output's view control has a group attribute.
        /// </summary>
        public bool IsGroupAssociation(Association association)
        {
            ViewCtrlItem templ_view = templDBSrvc.GetViewCtrl(association.SrcOut);
            if (templ_view != null && templ_view.HasGroupAttribute().Any())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both ends need view controls, and each end's group attribute list must hold an entry
        /// whose TypeNum equals the other end's unit type number. Example: an input on type 5
        /// listing TypeNum 7 and an output on type 7 listing TypeNum 5 pass. If only one side lists
        /// the other, the pair is refused.
        /// </summary>
        private bool CheckGroupPossibitity(TemplInput templInput, TemplOutput templOutput)
        {
            ViewCtrlItem view_templin = templDBSrvc.GetViewCtrl(templInput);
            ViewCtrlItem view_templout = templDBSrvc.GetViewCtrl(templOutput);

            if (view_templin == null || view_templout == null)
            {
                return false;
            }

            if (view_templin.HasGroupAttribute().Find(a => a.TypeNum.Equals(templOutput.UnitType.Num)) != null &&
                view_templout.HasGroupAttribute().Find(a => a.TypeNum.Equals(templInput.UnitType.Num)) != null)
            {
                return true;
            }

            return false;
        }

        #endregion Methods Jack Connect

        #region Groups Methods

        //Получение свойства, исключенного из группы
        public object GetExcludedProperty(LogicChain logicChain, GenericTag tag, CustomTemplProperty templProperty)
        {
            // Follows the property's excluded-attribute item to the object it points at on this
            // tag. With PropName I, that is the association ending at input number PropNum; with
            // P, the tag's parameter of that number. It returns null when there is no view
            // control, no excluded item, or any other PropName, and also when the association or
            // parameter does not exist.
            ViewExclCmdItem view_excl = templDBSrvc.GetViewCtrl(templProperty)?.HasExcludedAttribute();
            if (view_excl == null)
            {
                return null;
            }

            switch (view_excl.PropName)
            {
                case "I":
                    return logicChain.Associations.Find(a => a.Destination.Equals(tag) && a.DstIn.Num == view_excl.PropNum);
                case "P":
                    return logicChain.Parameters.Find(a => a.Tag.Equals(tag) && a.TemplProperty.Num == view_excl.PropNum);
            }

            return null;
        }

        public object GetExcludedTemplProperty(LogicChain logicChain, GenericTag tag,
                                               CustomTemplProperty templProperty)
        {
            // Same lookup as GetExcludedProperty, but it returns the template input or parameter
            // of the tag's type instead of the tag's stored object. Num is compared with PropNum
            // cast to ushort.
            ViewExclCmdItem view_excl = templDBSrvc.GetViewCtrl(templProperty)?.HasExcludedAttribute();
            if (view_excl == null)
            {
                return null;
            }

            switch (view_excl.PropName)
            {
                case "I":
                    return tag.UnitType.TemplInputs.Find(a => a.Num.Equals((ushort) view_excl.PropNum));
                case "P":
                    return tag.UnitType.TemplParams.Find(a => a.Num.Equals((ushort) view_excl.PropNum));
            }

            return null;
        }

        #endregion Groups Methods

        #region BusinessMethods Dependent From Templ

        /// <summary>
        /// Finds the tag that owns this one. That is the source of the first association into the
        /// tag, in the chain's association order, whose input has a group attribute but no
        /// group-exclude attribute. Returns null when there is no such association.
        /// </summary>
        public GenericTag GetOwnerTag(LogicChain logicChain, GenericTag tag)
        {
            GenericTag result_tag = null;
            var associations = logicChain.Associations.FindAll(a => a.Destination.Equals(tag));
            foreach (var item in associations)
            {
                ViewCtrlItem templ_view = templDBSrvc.GetViewCtrl(item.DstIn);
                if (templ_view != null && templ_view.HasGroupAttribute().Count > 0 && 
                    templ_view.HasGroupExcludeAttribute() == null)
                {
                    result_tag = item.Source;
                    break;
                }
            }

            return result_tag;
        }

        /// <summary>
        /// A unit type is dependent when at least one of its inputs has a view control with a
        /// non-empty group attribute list. Inputs without a view control are skipped.
        /// </summary>
        public bool CheckDependUnitType(TemplTagType tagType)
        {
            if (tagType.TemplInputs.Where(inp => templDBSrvc.GetViewCtrl(inp) != null).Select(
                                      inp => this.templDBSrvc.GetViewCtrl(inp)).Any(a => a.HasGroupAttribute().Count > 0))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Constant number 1 of a dependent unit type is always read-only. Any other property is
        /// read-only only when its view control carries a read-only attribute; a property without a
        /// view control is editable.
        /// </summary>
        public bool CheckReadOnlyProperty(CustomTemplProperty templProperty)
        {
            if (templProperty.Kind == EntityKinds.Constant 
                && templProperty.Num == 1 
                && CheckDependUnitType(templProperty.UnitType))
            {
                return true;
            }

            return templDBSrvc.GetViewCtrl(templProperty)?.HasReadOnlyAttrubite() != null;
        }

        public bool CheckReadOnlyPropertyOnMacroTemplate(CustomTemplProperty templProperty)
        {
            // These two numbers are the two constants BuildMacroTemplateConstants creates for
            // every macro type.
            return templProperty.Kind == EntityKinds.Constant && (templProperty.Num == 1 || templProperty.Num == 2); //Номер задачи + такт обсчета
        }
        
        ///<summary>
        ///Проверка видимости связи на панели
        ///по типу исходного тэга и типу цели
        ///</summary>
        public bool CheckVisibleAssociationOnMacroTemplate(Association association)
        {
            // A link is hidden when it ends at a macro output tag or starts at a macro input tag;
            // every other link is shown.
            return association.Destination.UnitType.Num != TemplTagType.MACRO_OUTPUT && association.Source.UnitType.Num != TemplTagType.MACRO_INPUT;
        }

        /// <summary>
        /// Collects the tag's stored constants and parameters whose template view control has a
        /// type-ref item pointing at templConststant's number. It first finds the matching
        /// templates on the tag's type, then filters the chain's entries for this tag by them.
        /// Constants come before parameters in the returned list.
        /// </summary>
        public System.Collections.Generic.List<object> GetConstantRefType(LogicChain logicChain, GenericTag tag, TemplConstant templConststant)
        {
            System.Collections.Generic.List<object> result = new System.Collections.Generic.List<object>();
            var lst_tmp_cnst = tag.UnitType.TemplConstants.
                FindAll(a => templDBSrvc.GetViewCtrl(a)?.HasTypeRefCmdItem()?.ConstantNum == templConststant.Num);
            var lst_tmp_prmt = tag.UnitType.TemplParams.
                FindAll(a => templDBSrvc.GetViewCtrl(a)?.HasTypeRefCmdItem()?.ConstantNum == templConststant.Num);

            result.AddRange(logicChain.Constants.FindAll(a => a.Tag.Equals(tag) && lst_tmp_cnst.Contains(a.TemplProperty)));
            result.AddRange(logicChain.Parameters.FindAll(a => a.Tag.Equals(tag) && lst_tmp_prmt.Contains(a.TemplProperty)));

            return result;
        }

        #endregion BusinessMethods Dependent From Templ

        #region Methods Validate Data

        /// <summary>
        /// Shared error path for the validation methods. With a log, the message is recorded as an
        /// error and the caller goes on to return null or false. Without a log, a plain Exception
        /// carrying the message is thrown, so the caller's own return is never reached.
        /// </summary>
        private void LogOrException(string message, ILogService log)
        {
            if (log != null)
            {
                log.Error(this, message, null);
                return;
            }

            throw new Exception(message);
        }

        /// <summary>
        /// Turns a raw value into a ConstantValue of the template constant's type and validates it.
        /// It converts first, then applies the template min, max and enum limits, then the
        /// macro-point rules when the chain is a macro. Every failure goes through LogOrException
        /// and yields null. templProperty is expected to be a TemplConstant, because its
        /// ConstantType is read after an as cast.
        /// </summary>
        public ConstantValue CheckConstantValue(object value, LogicChain logicChain, GenericTag tag,
                                                CustomTemplProperty templProperty, ILogService log)
        {
            ConstantValue const_value = null;
            try
            {
                const_value = new ConstantValue(value, (templProperty as TemplConstant).ConstantType.ConstantType);
            }
            catch (InvalidCastException e)
            {
                // Only these four exception types are turned into the log-or-throw path; any other
                // exception from the constructor propagates unchanged.
                LogOrException(e.Message, log);
                return null;
            }
            catch (FormatException e)
            {
                LogOrException(e.Message, log);
                return null;
            }
            catch (OverflowException e)
            {
                LogOrException(e.Message, log);
                return null;
            }
            catch (DataObjectException e)
            {
                LogOrException(e.Message, log);
                return null;
            }

            if (!ValidPredefLimitConstantValue(const_value, templProperty as TemplConstant, log))
            {
                return null;
            }

            // Macro rules apply only inside a macro group; the main chain skips them.
            if (logicChain.MacroTagType != null &&
                !ValidMacroTemplateConstantValue(logicChain, const_value, templProperty as TemplConstant, log))
            {
                return null;
            }

            return const_value;
        }

        /// <summary>
        /// Each limit's Val is turned into a ConstantValue of the value's own type before
        /// comparing. For example, a minimum of 5 refuses 3 because CompareTo is below zero. A
        /// constant without a view control passes, since all three lookups give null.
        /// </summary>
        private bool ValidPredefLimitConstantValue(ConstantValue cnstValue, TemplConstant templConstant,
                                                   ILogService log)
        {
            ViewMinimunCmdItem vw_min = templDBSrvc.GetViewCtrl(templConstant)?.HasMinimunAttribute();
            ViewMaximinCmdItem vw_max = templDBSrvc.GetViewCtrl(templConstant)?.HasMaximumAttribute();
            ViewEnumCmdItem vw_enum = templDBSrvc.GetViewCtrl(templConstant)?.HasEnum();

            if (vw_min != null && cnstValue.CompareTo(new ConstantValue(vw_min.Val, cnstValue.ConstType)) < 0)
            {
                LogOrException(
                               String.Format(Strings.ValueMinimumError, Convert.ToString(cnstValue), vw_min.Val), log);
                return false;
            }

            if (vw_max != null && cnstValue.CompareTo(new ConstantValue(vw_max.Val, cnstValue.ConstType)) > 0)
            {
                LogOrException(
                               String.Format(Strings.ValueMaximumError, Convert.ToString(cnstValue), vw_max.Val), log);
                return false;
            }

            // Enum membership is a string comparison: the value's Convert.ToString text must equal
            // an item's Value exactly.
            if (vw_enum != null && templDBSrvc.GetEnums(templConstant).Find(a => a.Value.Equals(Convert.ToString(cnstValue))) == null)
            {
                LogOrException(String.Format(Strings.ValueEnumError, Convert.ToString(cnstValue)), log);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies only to constant number 10 of macro input and output tags, the constant
        /// CanDeleteTag reads to find the point. Its value must not equal that of any constant in
        /// the chain with the same template. It must also lie between MACRO_POINT_MIN and
        /// MACRO_POINT_MAX, the range the macro builders number their inputs and outputs from.
        /// Every other constant passes.
        /// </summary>
        public bool ValidMacroTemplateConstantValue(LogicChain logicChain,
                                                    ConstantValue cnstValue, TemplConstant templConstant, ILogService log)
        {
            if (templConstant.UnitType.Num == TemplTagType.MACRO_INPUT && templConstant.Num == 10 ||
                templConstant.UnitType.Num == TemplTagType.MACRO_OUTPUT && templConstant.Num == 10)
            {
                if (logicChain.Constants.Any(a => a.TemplProperty.Equals(templConstant) && a.Value.Equals(cnstValue)))
                {
                    if (templConstant.UnitType.Num == TemplTagType.MACRO_INPUT)
                    {
                        LogOrException(String.Format(Strings.MacroInExistsError, Convert.ToString(cnstValue)), log);
                    }
                    else
                    {
                        LogOrException(String.Format(Strings.MacroOutExistsError, Convert.ToString(cnstValue)), log);
                    }

                    return false;
                }

                // Both bounds are inclusive, so a value equal to MACRO_POINT_MIN or
                // MACRO_POINT_MAX is accepted.
                if (Convert.ToByte(cnstValue) < TemplTagType.MACRO_POINT_MIN ||
                    Convert.ToByte(cnstValue) > TemplTagType.MACRO_POINT_MAX)
                {
                    LogOrException(string.Format(Strings.MacroPointsError,
                                                 TemplTagType.MACRO_POINT_MIN,
                                                 TemplTagType.MACRO_POINT_MAX),
                                   log);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a DataValue of the given type and checks it against the property's min, max and
        /// enum attributes, in the same order as the constant checks. Unlike those checks, the
        /// messages and the enum lookup use the raw input value rather than the converted one.
        /// </summary>
        public DataValue BuildDataValue(object value, ValueTypes valueType, LogicChain logicChain, GenericTag tag,
                                        CustomTemplProperty templProperty, ILogService log = null)
        {
            DataValue data_value = null;
            try
            {
                data_value = new DataValue(value, valueType);
            }
            catch (InvalidCastException e)
            {
                LogOrException(e.Message, log);
                return null;
            }
            catch (FormatException e)
            {
                LogOrException(e.Message, log);
                return null;
            }
            catch (OverflowException e)
            {
                LogOrException(e.Message, log);
                return null;
            }
            catch (DataObjectException e)
            {
                LogOrException(e.Message, log);
                return null;
            }

            ViewMinimunCmdItem vw_min = templDBSrvc.GetViewCtrl(templProperty)?.HasMinimunAttribute();
            ViewMaximinCmdItem vw_max = templDBSrvc.GetViewCtrl(templProperty)?.HasMaximumAttribute();
            ViewEnumCmdItem vw_enum = templDBSrvc.GetViewCtrl(templProperty)?.HasEnum();

            if (vw_min != null && data_value.CompareTo(new DataValue(vw_min.Val, valueType)) < 0)
            {
                LogOrException(String.Format(Strings.ValueMinimumError, value, vw_min.Val), log);
                return null;
            }

            if (vw_max != null && data_value.CompareTo(new DataValue(vw_max.Val, valueType)) > 0)
            {
                LogOrException(String.Format(Strings.ValueMaximumError, value, vw_max.Val), log);
                return null;
            }
            // The enum match compares Convert.ToString of the raw input with each item's Value.
            if (vw_enum != null && templDBSrvc.GetEnums(templProperty).Find(a => a.Value.Equals(Convert.ToString(value))) == null)
            {
                LogOrException(String.Format(Strings.ValueEnumError, value), log);
                return null;
            }

            return data_value;
        }

        /// <summary>
        /// Resolves a parameter's value type before building the value. A Variant parameter with a
        /// type-ref attribute takes its type from the tag's constant numbered ConstantNum, whose
        /// value is read as a byte and cast to ValueTypes; without that constant, 0 is cast
        /// instead. templProperty must be a TemplParam, or the direct cast throws
        /// InvalidCastException before any log handling.
        /// </summary>
        public DataValue CheckDataValue(object value, LogicChain logicChain, GenericTag tag,
                                        CustomTemplProperty templProperty, ILogService log = null)
        {
            ViewTypeRefCmdItem vw_ref = templDBSrvc.GetViewCtrl(templProperty)?.HasTypeRefCmdItem();

            ValueTypes value_type = ((TemplParam) templProperty).ParamType.ValueType;
            if (vw_ref != null && value_type == ValueTypes.Variant)
            {
                Constant constant = logicChain.Constants.Find(a => a.Tag.Equals(tag) && a.TemplProperty.Num == vw_ref.ConstantNum);
                value_type = (ValueTypes) (constant == null ? 0 : Convert.ToByte(constant.Value));
            }

            return BuildDataValue(value, value_type, logicChain, tag, templProperty, log);
        }

        #endregion Methods Validate Data

        #region Diandostic Methods

        /// <summary>
        /// Returns the template service's view control for the property unchanged, for callers that
        /// read its attributes themselves.
        /// </summary>
        public ViewCtrlItem GetPropertyViewCtrl(CustomTemplProperty templProperty)
        {
            return this.templDBSrvc.GetViewCtrl(templProperty);
        }

        #endregion Diandostic Methods

        #region Tasks Methods

        /// <summary>
        /// True when any tag in the chain has the SYSTEM_TAG type number.
        /// </summary>
        public bool HasSystemTag(LogicChain logicChain)
        {
            return logicChain.Tags.Any(a => a.UnitType.Num.Equals(TemplTagType.SYSTEM_TAG));
        }

        /// <summary>
        /// True when any tag in the chain has the TASK_TAG type number.
        /// </summary>
        public bool HasTaskTag(LogicChain logicChain)
        {
            return logicChain.Tags.Any(a => a.UnitType.Num.Equals(TemplTagType.TASK_TAG));
        }

        /// <summary>
        /// A task tag may be deleted when another task tag remains. If it is the only task,
        /// deletion is allowed only when the chain holds no other kind of tag. Example: one task
        /// plus two other tags refuses; a chain holding just that task allows.
        /// </summary>
        public bool CanDeleteTaskTag(LogicChain logicChain, GenericTag taskTag)
        {
            if (!logicChain.Tags.Any(a => a.UnitType.Num == TemplTagType.TASK_TAG && !a.Equals(taskTag)))
            {
                //Попытка удалить задачу, и она единственная
                if (!logicChain.Tags.Any(a => a.UnitType.Num != TemplTagType.TASK_TAG))
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        #endregion Tasks Methods

        #region Macro Methods

        /// <summary>
        /// Creates a new macro unit type with the smallest free user type number, starting at 1.
        /// The existing macro types are sorted with TemplMacroTagUserComparer and walked: each one
        /// whose UserType does not exceed the candidate pushes the candidate up by one, and the
        /// first larger one ends the walk. Example: user types 1, 2 and 4 in that order give 3.
        /// Reaching 255 throws. The label and name are formatted with the chosen number.
        /// </summary>
        public TemplMacroTagType BuildMacroTemplate()
        {
            var macrotags = this.templDBSrvc.GetUnitTypes().Where(item => item is TemplMacroTagType).
                Select(item => (TemplMacroTagType) item).ToList();
            byte usertype = 1;
            if (macrotags.Count > 0)
            {
                macrotags.Sort(new TemplMacroTagUserComparer());
                foreach (var itemtype in macrotags)
                {
                    if (itemtype.UserType > usertype)
                    {
                        break;
                    }

                    usertype++;
                    if (usertype == byte.MaxValue)
                    {
                        throw new DatabaseGenerationUsedMacroIDExeption(Strings.MacroUserIDLimit);
                    }
                }
            }

            return this.templDBSrvc.BuildMactoUnitType(
                                         usertype, String.Format(Strings.MacroLabelDefault, usertype),
                                         String.Format(Strings.MacroNameDefault, usertype));
        }

        /// <summary>
        /// Every macro type gets constant 1 of type Byte and constant 2 of type UInt16.
        /// CheckReadOnlyPropertyOnMacroTemplate locks these two numbers, and
        /// BuildMacroTemplateDefaults gives number 2 its default.
        /// </summary>
        public System.Collections.Generic.List<TemplConstant> BuildMacroTemplateConstants(TemplMacroTagType t_type)
        {
            System.Collections.Generic.List<TemplConstant> templ_cnsts = new System.Collections.Generic.List<TemplConstant>();
            
            TemplConstant templ_cnst = this.templDBSrvc.BuildTemplConstant(t_type, 
                                     1,
                                      Strings.ConstTaskLabel, ConstantTypes.Byte, "Номер задачи");
            templ_cnst.LocalName = Strings.ConstTaskName;
            templ_cnsts.Add(templ_cnst);

            templ_cnst = templDBSrvc.BuildTemplConstant(t_type, 
                                     2, 
                                     Strings.ConstTaktLabel, ConstantTypes.UInt16, "Такт обсчета [сек]");
            templ_cnst.LocalName = Strings.ConstTaktName;
            templ_cnsts.Add(templ_cnst);
            
            return templ_cnsts;
        }

        /// <summary>
        /// Creates one Variant input per number from MACRO_POINT_MIN to MACRO_POINT_MAX inclusive,
        /// each numbered with that value, so every macro type gets MACRO_POINT_MAX −
        /// MACRO_POINT_MIN + 1 inputs. Constant 10 on a macro input tag selects one of them.
        /// </summary>
        public System.Collections.Generic.List<TemplInput> BuildMacroTemplateInputs(TemplMacroTagType t_type)
        {
            System.Collections.Generic.List<TemplInput> result = new System.Collections.Generic.List<TemplInput>();
            
            for (int i = TemplTagType.MACRO_POINT_MIN; i <= TemplTagType.MACRO_POINT_MAX; i++)
            {
                var templ_inp = templDBSrvc.BuildTemplInput(t_type, (ushort) i,
                                                            String.Format(Strings.MacroInputLabel, i),
                                                            ValueTypes.Variant, $"Вход {i}");
                templ_inp.LocalName = String.Format(Strings.MacroInputName, i);
                result.Add(templ_inp);
            }

            return result;
        }

        /// <summary>
        /// Same range and numbering as BuildMacroTemplateInputs, producing Variant outputs that
        /// constant 10 on a macro output tag selects from.
        /// </summary>
        public System.Collections.Generic.List<TemplOutput> BuildMacroTemplateOutputs(TemplMacroTagType t_type)
        {
            System.Collections.Generic.List<TemplOutput> result = new System.Collections.Generic.List<TemplOutput>();

            for (int i = TemplTagType.MACRO_POINT_MIN; i <= TemplTagType.MACRO_POINT_MAX; i++)
            {
                var templ_out = templDBSrvc.BuildTemplOutput(t_type, (ushort) i,
                                                             String.Format(Strings.MacroOutputLabel, i),
                                                             ValueTypes.Variant, $"Выход {i}");
                templ_out.LocalName = String.Format(Strings.MacroOutputName, i);
                result.Add(templ_out);
            }

            return result;
        }

        /// <summary>
        /// Adds a default of "1000" for every constant numbered 2 in customTempls, matching the
        /// second constant BuildMacroTemplateConstants creates. Other properties get no default
        /// here.
        /// </summary>
        public void BuildMacroTemplateDefaults(ListDefaults defaultItems,
                                               System.Collections.Generic.List<CustomTemplProperty> customTempls)
        {
            foreach (var templ_cnst in customTempls)
            {
                if (templ_cnst.Kind == EntityKinds.Constant && templ_cnst.Num == 2) //Такт обсчета
                {
                    defaultItems.Add(templDBSrvc.BuildDefaultItem(templ_cnst, "1000"));
                }
            }
        }

        /// <summary>
        /// A macro type counts as used when any tag of this chain has it as its unit type; other
        /// chains are not searched.
        /// </summary>
        public bool IsMacroTypeUsed(TemplMacroTagType t_type, LogicChain logicChain)
        {
            return logicChain.Tags.Any(a => a.UnitType.Equals(t_type));
        }

        /// <summary>
        /// The next task number is one above the largest value held by constant 1 of TASK_TAG tags
        /// in the chain; for example, 0 and 3 give 4. A chain with no such constants starts at 0.
        /// </summary>
        public byte NewTaskNumber(LogicChain logicChain)
        {
            var unit_tasks = logicChain.Constants.FindAll(a => a.TemplProperty.UnitType.Num == TemplTagType.TASK_TAG
                                                               && a.TemplProperty.Num == 1);
            if (unit_tasks.Count > 0)
            {
                return (byte) (unit_tasks.Max(a => Convert.ToByte(a.Value))
                               + 1);
            }

            return 0;
        }
        
        #endregion Macro Methods
    }

    #endregion [DatabaseService] Class
}
