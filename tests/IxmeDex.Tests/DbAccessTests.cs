/*
 * Exercises the template database and the project database through the calls the program makes.
 * BuildTemplate assembles a small device template whose PID unit holds every property kind, with
 * rule strings, enum items and a default. The tests then hash and edit that template, parse view
 * rule strings, create tags and macro chains, and check or convert values against the rules.
 * AddTag and AddMacro repeat the command steps in the order those commands need. Outcome turns a
 * conversion's result or exception into one comparable string. Each test builds its own template
 * and project, so no state passes between tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IxmeDex.Core;
using IxmeDex.DbAccess;
using Xunit;

namespace IxmeDex.Tests
{
    /// <summary>
    /// IxmeDex.DbAccess through the calls the program makes: the template database
    /// (TemplDatabaseService, TemplStreamOperation.ComputeHash as ManifestAction/JsonStorage check it)
    /// and the project database (DatabaseService as Editor and the DbAccess commands use it).
    /// </summary>
    public class DbAccessTests
    {
        /// <summary>
        /// Keeps only the texts passed to Error and drops the other levels. The event's accessors
        /// are empty, so subscribing does nothing. The value-check tests count Errors to see that
        /// one refusal logs exactly one message.
        /// </summary>
        private sealed class RecordingLog : ILogService
        {
            public readonly List<string> Errors = new List<string>();
            public void Info(object sender, string text, object source = null) { }
            public void Success(object sender, string text, object source = null) { }
            public void Warning(object sender, string text, object source = null) { }
            public void Error(object sender, string text, object source = null) { Errors.Add(text); }
            public event EventHandler<object> OnSelectMessage { add { } remove { } }
        }

        /// <summary>
        /// Stores the message given to SetReason. A Message still null after CanCreateTag means no
        /// reason was reported.
        /// </summary>
        private sealed class Reason : IDataOperationReasonFailure
        {
            public string Message;
            public void SetReason(string message) { Message = message; }
        }

        /// <summary>
        /// Bundles one template service and its device info with the entities the tests edit or
        /// compare. Device is the same object passed to ComputeHash, so changing its Version
        /// changes the hash.
        /// </summary>
        private sealed class Templ
        {
            public readonly TemplDatabaseService Db = new TemplDatabaseService();
            public readonly DeviceInfoCfg Device = new DeviceInfoCfg { DeviceType = "TestDev", Version = 0x0100 };
            public TemplTagType System, Pid, Timer, MacroIn;
            public TemplConstant Mode, Gain, Kind, Mask;
            public TemplParam Level, Value;
        }

        /// <summary>A device template: the system unit, a unit with every property kind and rules, a limited and a macro-port unit.</summary>
        private static Templ BuildTemplate()
        {
            var t = new Templ();
            var db = t.Db;
            // Called before any unit type is added, in every build of the template here.
            db.CreateTemplateData();
            t.System = db.CreateUnitType(TemplTagType.SYSTEM_TAG, TemplTagType.SYSTEM_LABEL, "System", "Sys");
            db.SetViewCtrlString(t.System, "S");

            // Constants are numbered 1 to 4 in the order Mode, Gain, Kind, Mask.
            // ProjectDatabase_CreatesTagsFromTemplate expects GetConstants to list them in that
            // order.
            t.Pid = db.CreateUnitType(1, "Pid", "PID", "Control");
            t.Mode = db.CreateTemplConstant(t.Pid, 1, "Mode", ConstantTypes.Byte, "Mode");
            // The E rule is set before any enum item is added; CreateEnumItem is refused on Gain,
            // which has no E or B rule. Items 0 and 2 leave 1 out, and the value checks rely on
            // that gap.
            db.SetViewCtrlString(t.Mode, "E");
            db.CreateEnumItem(t.Mode, "0", "Off");
            db.CreateEnumItem(t.Mode, "2", "Auto");
            t.Gain = db.CreateTemplConstant(t.Pid, 2, "Gain", ConstantTypes.Int16, "Gain");
            // The limits -10 and 10 are inclusive: 10 is accepted and 11 or -11 refused. The hash
            // test edits both the default 1 and this rule string.
            db.SetViewCtrlString(t.Gain, "Min:[-10]|Max:[10]");
            db.SetDefaultItem(t.Gain, "1");
            // A ValueType constant whose number, 3, the Value parameter names in its T:[3] rule.
            t.Kind = db.CreateTemplConstant(t.Pid, 3, "Kind", ConstantTypes.ValueType, "Value kind");
            t.Mask = db.CreateTemplConstant(t.Pid, 4, "Mask", ConstantTypes.UInt16, "Mask");
            // B marks a bit mask and $ asks for hex display.
            // PropertyToString_BitMaskConstant_ShowsHexOfTypeWidth expects 5 shown as 0x0005.
            db.SetViewCtrlString(t.Mask, "B|$");
            db.CreateTemplCharacter(t.Pid, 1, "Note", "Note");
            // The input carries M, which the owner test shows is allowed on inputs and outputs but
            // refused on a constant.
            db.SetViewCtrlString(db.CreateTemplInput(t.Pid, 1, "In", ValueTypes.Float, "Input"), "M");
            db.CreateTemplOutput(t.Pid, 1, "Out", ValueTypes.Float, "Output");
            t.Level = db.CreateTemplParam(t.Pid, 1, "Level", ValueTypes.Integer, "Level");
            db.SetViewCtrlString(t.Level, "Min:[0]|Max:[100]");
            // An enum parameter with items 1 and 4; 3 is refused and 4 accepted.
            var sel = db.CreateTemplParam(t.Pid, 2, "Sel", ValueTypes.Unsigned, "Select");
            db.SetViewCtrlString(sel, "E");
            db.CreateEnumItem(sel, "1", "One");
            db.CreateEnumItem(sel, "4", "Four");
            t.Value = db.CreateTemplParam(t.Pid, 3, "Value", ValueTypes.Variant, "Value");
            // T:[3] makes the Variant parameter take its type from constant number 3 (Kind) on the
            // same tag.
            db.SetViewCtrlString(t.Value, "T:[3]");

            t.Timer = db.CreateUnitType(2, "Timer", "Timer", "Time");
            // IMax:[2] caps Timer tags at two per project; the third one is refused.
            db.SetViewCtrlString(t.Timer, "IMax:[2]");
            // Uses the MACRO_INPUT number, so GetAvaibleTagTypes does not offer it and
            // CanCreateTag refuses it in the main chain.
            t.MacroIn = db.CreateUnitType(TemplTagType.MACRO_INPUT, "MacroIn", "Macro input", "Macro");
            return t;
        }

        private static CommonEntity Find(Templ t, string label)
        {
            // Searches each unit type's constants, inputs, outputs, parameters and characters,
            // then the unit itself, and returns the first match. The labels in BuildTemplate are
            // distinct, so each lookup has one answer. First throws when no label matches.
            return t.Db.GetUnitTypes()
                    .SelectMany(u => u.TemplConstants.Cast<CommonEntity>().Concat(u.TemplInputs).Concat(u.TemplOutputs)
                                      .Concat(u.TemplParams).Concat(u.TemplCharacters).Append(u))
                    .First(e => e.Label == label);
        }

        /// <summary>As CreateTagCommand does it: check the ID, take it, then the next order.</summary>
        private static GenericTag AddTag(DatabaseService ds, LogicChain chain, TemplTagType type)
        {
            // The check comes before the ID is taken, and the tag joins the chain only after both
            // ID and order are set. In a fresh chain two calls give ID and order 1, then 2.
            ds.CheckGenerateTagID(chain);
            var tag = new GenericTag { UnitType = type };
            tag.ID = ds.GenerateTagID(chain);
            tag.Order = ds.GenerateNewOrder(chain);
            chain.Tags.Add(tag);
            return tag;
        }

        /// <summary>As CrtDelMacroTemplCommand does it: a new macro type with its own chain.</summary>
        private static LogicChain AddMacro(DatabaseService ds)
        {
            // The macro type's defaults are collected in a separate ListDefaults and added to the
            // template afterwards. TemplateHash_IgnoresMacroTypesMadeInTheProject shows one macro
            // raises Defaults.Count by one.
            TemplMacroTagType macro = ds.BuildMacroTemplate();
            var defaults = new ListDefaults();
            List<TemplConstant> constants = ds.BuildMacroTemplateConstants(macro);
            ds.BuildMacroTemplateDefaults(defaults, constants.Cast<CustomTemplProperty>().ToList());
            macro.TemplConstants.AddRange(constants);
            macro.TemplInputs.AddRange(ds.BuildMacroTemplateInputs(macro));
            macro.TemplOutputs.AddRange(ds.BuildMacroTemplateOutputs(macro));
            ds.Data.Template.TemplTagTypes.Add(macro);
            ds.Data.Template.Defaults.AddRange(defaults);
            // The chain is linked to its macro type and stored in MacroGroups, not in MainChain.
            // That lets tests place tags inside a macro template.
            LogicChain chain = DatabaseService.CreateLogicChain();
            chain.MacroTagType = macro;
            ds.Data.MacroGroups.Add(chain);
            return chain;
        }

        /// <summary>
        /// Builds a fresh template, opens a project database over its TemplData, and adds one PID
        /// tag to the main chain. That tag gets ID 1.
        /// </summary>
        private static (Templ t, DatabaseService ds, LogicChain chain, GenericTag tag) NewProject()
        {
            Templ t = BuildTemplate();
            var ds = new DatabaseService(t.Device, t.Db.TemplData);
            LogicChain chain = ds.Data.MainChain;
            return (t, ds, chain, AddTag(ds, chain, t.Pid));
        }

        /// <summary>
        /// Switches to the invariant culture so strings such as 1.5 parse with a dot on any
        /// machine. The finally block restores the caller's culture even when the conversion
        /// throws. The result is the type name and value, as in Byte:255, or only the exception's
        /// type name. A null result is reported as NullReferenceException, from r.GetType().
        /// </summary>
        private static string Outcome(Func<object> convert)
        {
            CultureInfo saved = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                object r = convert();
                return r.GetType().Name + ":" + Convert.ToString(r, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                return e.GetType().Name;
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }

        // ------------------------------------------------------------------ template and hash

        [Theory]
        [InlineData("default")]   // DefaultItemToStream
        [InlineData("enum")]      // EnumItemToStream
        [InlineData("view")]      // ViewCtrlItemToStream
        [InlineData("property")]  // TemplTagTypeToStream / TemplPropertyToStream
        [InlineData("device")]    // the DeviceInfoCfg part
        public void TemplateHash_SameOnRecompute_ChangedByEdit(string edit)
        {
            // The hash is 32 lowercase hex digits and equal on recomputing. Each case then changes
            // one part of the template or device info, and the hash must change too.
            Templ t = BuildTemplate();
            string before = TemplStreamOperation.ComputeHash(t.Db.TemplData, t.Device);
            Assert.Matches("^[0-9a-f]{32}$", before);
            Assert.Equal(before, TemplStreamOperation.ComputeHash(t.Db.TemplData, t.Device));

            switch (edit)
            {
                case "default": t.Db.SetDefaultItem(t.Gain, "2"); break;
                case "enum": t.Db.CreateEnumItem(t.Mode, "3", "Manual"); break;
                case "view": t.Db.SetViewCtrlString(t.Gain, "Min:[-10]|Max:[20]"); break;
                case "property": t.Db.CreateTemplOutput(t.Pid, 2, "Alarm", ValueTypes.Discret, "Alarm"); break;
                case "device": t.Device.Version++; break;
            }

            Assert.NotEqual(before, TemplStreamOperation.ComputeHash(t.Db.TemplData, t.Device));
        }

        [Fact]
        public void TemplateHash_IgnoresMacroTypesMadeInTheProject()
        {
            // The project's template and device info are hashed, not the builder's own objects.
            var (_, ds, _, _) = NewProject();
            string before = TemplStreamOperation.ComputeHash(ds.Data.Template, ds.Data.DeviceInfo);
            int defaults = ds.Data.Template.Defaults.Count;

            AddMacro(ds);

            // The macro really adds a type and a default, yet the hash stays the same.
            Assert.Equal(defaults + 1, ds.Data.Template.Defaults.Count);
            Assert.Equal(before, TemplStreamOperation.ComputeHash(ds.Data.Template, ds.Data.DeviceInfo));
        }

        [Theory]
        [InlineData("Gain", "1", "TemplDatabaseException")]  // no E or B rule on the owner
        [InlineData("In", "1", "TemplDatabaseException")]    // inputs take no enum
        [InlineData("Mode", "300", "OverflowException")]     // value must fit the constant's type
        [InlineData("Mode", "0", "TemplDatabaseException")]  // value already listed
        public void CreateEnumItem_RefusesWhatTheOwnerCannotTake(string owner, string value, string error)
        {
            // The count taken first shows that a refused CreateEnumItem leaves Enums unchanged.
            // For Mode, 300 is too large for a Byte and fails as an OverflowException.
            Templ t = BuildTemplate();
            int count = t.Db.TemplData.Enums.Count;

            Assert.Equal(error, Outcome(() => t.Db.CreateEnumItem(Find(t, owner), value, "New")));
            Assert.Equal(count, t.Db.TemplData.Enums.Count);
        }

        [Fact]
        public void DeleteUnitType_RemovesOnlyItsOwnRulesEnumsAndDefaults()
        {
            Templ t = BuildTemplate();

            // Deleting Pid and Timer removes their rules, enums and default, including those on
            // Pid's constants and parameters. Only the System and MacroIn types and System's S
            // rule remain.
            t.Db.DeleteUnitType(t.Pid);
            t.Db.DeleteUnitType(t.Timer);

            TemplDataRepository data = t.Db.TemplData;
            Assert.Equal(new[] { t.System, t.MacroIn }, data.TemplTagTypes);
            Assert.Equal(new CommonEntity[] { t.System }, data.ViewCtrls.Select(v => v.OwnerTempl));
            Assert.Empty(data.Enums);
            Assert.Empty(data.Defaults);
        }

        // ------------------------------------------------------------------ view rules

        [Theory]
        [InlineData("R | S", "R,S")]
        [InlineData("Min:[-5]", "Min=-5")]
        [InlineData("Max : [ 100 ]", "Max=100")]
        [InlineData("T:[3]", "T=3")]
        [InlineData("G:[1, 2,3]", "G=1,G=2,G=3")]
        [InlineData("X:[P:3]", "X=P3")]
        [InlineData("IMax:[2]", "IMax=2")]
        [InlineData("Min:[1.5]", "")]  // limits are whole numbers: the token is dropped
        [InlineData("Q|", "")]         // unknown and empty tokens are dropped
        public void ParseString_ReadsViewRuleSyntax(string ctrl, string expected)
        {
            // Each parsed item becomes a short name=value text, and plain flags show their
            // ctrlChar. For example, G:[1, 2,3] yields three group items, with the spaces trimmed:
            // G=1,G=2,G=3.
            IEnumerable<string> items = ViewCtrlItem.ParseString(ctrl).Select(item => item switch
            {
                ViewMinimunCmdItem m => "Min=" + m.Val,
                ViewMaximinCmdItem m => "Max=" + m.Val,
                ViewTypeRefCmdItem r => "T=" + r.ConstantNum,
                ViewGroupCmdItem g => "G=" + g.TypeNum,
                ViewExclCmdItem x => "X=" + x.PropName + x.PropNum,
                ViewInstanceMaxCmdItem i => "IMax=" + i.Val,
                _ => item.ctrlChar
            });

            Assert.Equal(expected, string.Join(",", items));
        }

        [Theory]
        [InlineData("In", "E", false)]       // enum: constants, parameters, characters only
        [InlineData("Gain", "M", false)]     // mandatory: inputs and outputs only
        [InlineData("Mode", "$", false)]     // hex: UInt16/UInt32 constants only
        [InlineData("Mask", "$", true)]
        [InlineData("Level", "S", false)]    // singleton: unit types only
        [InlineData("Level", "R|X:[I:1]", true)]
        public void ViewRule_OwnerMustAllowEveryToken(string owner, string ctrl, bool allowed)
        {
            // A refused rule string must leave the earlier one in place. GetViewCtrl gives null
            // when the entity has no rule yet, hence the null-conditional.
            Templ t = BuildTemplate();
            CommonEntity entity = Find(t, owner);
            string before = t.Db.GetViewCtrl(entity)?.CtrlString;

            if (allowed)
            {
                t.Db.SetViewCtrlString(entity, ctrl);
                Assert.Equal(ctrl, t.Db.GetViewCtrl(entity).CtrlString);
            }
            else
            {
                Assert.Throws<TemplDatabaseException>(() => t.Db.SetViewCtrlString(entity, ctrl));
                Assert.Equal(before, t.Db.GetViewCtrl(entity)?.CtrlString);
            }
        }

        // ------------------------------------------------------------------ project database

        [Fact]
        public void ProjectDatabase_CreatesTagsFromTemplate()
        {
            Templ t = BuildTemplate();
            var ds = new DatabaseService(t.Device, t.Db.TemplData);
            LogicChain chain = ds.Data.MainChain;
            var reason = new Reason();

            // A successful check leaves the reason untouched, so Message stays null.
            Assert.True(ds.CanCreateTag(chain, t.Pid, reason));
            Assert.Null(reason.Message);
            GenericTag first = AddTag(ds, chain, t.Pid);
            GenericTag second = AddTag(ds, chain, t.Pid);

            Assert.Equal((1, 1, 2, 2), (first.ID, first.Order, second.ID, second.Order));
            List<PropertyKeyPair> constants = ds.GetConstants(chain, first);
            Assert.Equal(new[] { "Mode", "Gain", "Kind", "Mask" }, constants.Select(p => p.TemplProperty.Label));
            // A new tag has no constant values set, so no pair carries a ConnProperty.
            Assert.All(constants, p => Assert.Null(p.ConnProperty));
            Assert.Equal(ConnectionPointType.Input, ds.GetInputs(chain, first).Single().PointType);
            Assert.Equal(ConnectionPointType.Output, ds.GetOutputs(chain, first).Single().PointType);
            // Macro input types are left out of the main chain's offer, while ordinary units such
            // as Pid are offered.
            List<TemplTagType> offered = ds.GetAvaibleTagTypes(chain, null);
            Assert.Contains(t.Pid, offered);
            Assert.DoesNotContain(t.MacroIn, offered);
        }

        [Theory]
        [InlineData("singleton")]    // S: the system unit exists once
        [InlineData("instanceMax")]  // IMax:[2]: no third timer
        [InlineData("mainChain")]    // a macro input block outside a macro template
        [InlineData("macroLoop")]    // a macro placed inside a macro it contains
        [InlineData("impure")]       // I: a type barred from macro templates
        public void CanCreateTag_RefusesWhatTheTemplateForbids(string rule)
        {
            // Where the case allows, the first creation is shown to be possible before the
            // forbidden one is set up. Every refusal must come with a non-empty reason.
            Templ t = BuildTemplate();
            var ds = new DatabaseService(t.Device, t.Db.TemplData);
            LogicChain chain = ds.Data.MainChain;
            TemplTagType type = null;
            switch (rule)
            {
                case "singleton":
                    type = t.System;
                    // System is accepted once; after one tag exists, its S rule refuses a second.
                    Assert.True(ds.CanCreateTag(chain, type, null));
                    AddTag(ds, chain, type);
                    break;
                case "instanceMax":
                    type = t.Timer;
                    AddTag(ds, chain, type);
                    // Two Timer tags are allowed and the third is refused.
                    Assert.True(ds.CanCreateTag(chain, type, null));
                    AddTag(ds, chain, type);
                    break;
                case "mainChain":
                    type = t.MacroIn;
                    break;
                case "macroLoop":
                    // The two macros are first shown to allow placing b in a. An instance of a is
                    // then put in b, and after that b inside a is refused.
                    LogicChain a = AddMacro(ds), b = AddMacro(ds);
                    Assert.True(ds.CanCreateTag(a, b.MacroTagType, null));
                    AddTag(ds, b, a.MacroTagType);
                    chain = a;
                    type = b.MacroTagType;
                    break;
                case "impure":
                    chain = AddMacro(ds);
                    Assert.True(ds.CanCreateTag(chain, t.Pid, null));
                    t.Db.SetViewCtrlString(t.Pid, "I");
                    type = t.Pid;
                    break;
            }
            var reason = new Reason();

            Assert.False(ds.CanCreateTag(chain, type, reason));
            Assert.False(string.IsNullOrEmpty(reason.Message));
        }

        [Fact]
        public void GenerateTagID_LoadedChain_ContinuesAfterHighestID()
        {
            var (t, ds, chain, _) = NewProject();
            chain.Tags.Add(new GenericTag { ID = 7, UnitType = t.Pid });
            // With the counter reset to 0, the next ID comes from the tags already present. The
            // highest is 7, so 8 is issued; NewProject's tag has ID 1.
            chain.LastTagID = 0;  // as read from a file: the counter is derived again

            Assert.Equal(8, ds.GenerateTagID(chain));
        }

        [Fact]
        public void GenerateTagID_AtLimit_Refuses()
        {
            var (_, ds, chain, _) = NewProject();
            // From 65534 one more ID, 65535, is issued. The next call throws and leaves LastTagID
            // at 65535.
            chain.LastTagID = 65534;

            Assert.Equal(65535, ds.GenerateTagID(chain));
            var e = Assert.Throws<DatabaseGenerationIDExeption>(() => ds.GenerateTagID(chain));
            Assert.False(string.IsNullOrEmpty(e.Message));
            Assert.Equal(65535, chain.LastTagID);
        }

        [Fact]
        public void BuildMacroTemplate_TakesSmallestFreeUserType()
        {
            var (_, ds, _, _) = NewProject();
            AddMacro(ds);
            LogicChain second = AddMacro(ds);
            AddMacro(ds);
            // Removing the second macro's type leaves a gap. The next macro type fills it with
            // user type 2, and its Num is MACRO_TAG.
            ds.Data.Template.TemplTagTypes.Remove(second.MacroTagType);

            TemplMacroTagType next = ds.BuildMacroTemplate();

            Assert.Equal((byte)2, next.UserType);
            Assert.Equal(TemplTagType.MACRO_TAG, next.Num);
        }

        // ------------------------------------------------------------------ value checks

        [Theory]
        [InlineData("Gain", "11")]    // above Max:[10]
        [InlineData("Gain", "-11")]   // below Min:[-10]
        [InlineData("Mode", "1")]     // not in the enum 0, 2
        [InlineData("Mode", "300")]   // does not fit a byte
        [InlineData("Kind", "5")]     // no such value type
        [InlineData("Level", "101")]  // parameter above Max:[100]
        [InlineData("Sel", "3")]      // parameter not in the enum 1, 4
        [InlineData("Level", "ten")]  // not a number
        public void CheckValue_OutsideRules_IsLoggedAndRefused(string property, string value)
        {
            var (t, ds, chain, tag) = NewProject();
            var log = new RecordingLog();
            var templ = (CustomTemplProperty)Find(t, property);

            // Constants go through CheckConstantValue and parameters through CheckDataValue. With
            // a log, each refusal returns null and logs exactly one non-empty error.
            object result = templ is TemplConstant
                ? ds.CheckConstantValue(value, chain, tag, templ, log)
                : ds.CheckDataValue(value, chain, tag, templ, log);

            Assert.Null(result);
            Assert.Single(log.Errors);
            Assert.False(string.IsNullOrEmpty(log.Errors[0]));
        }

        [Fact]
        public void CheckConstantValue_OutsideRulesWithoutLog_Throws()
        {
            var (t, ds, chain, tag) = NewProject();

            // With no log the same refusal to 11 throws. Assert.Throws<Exception> requires the
            // exact type Exception, not a subclass.
            Assert.Throws<Exception>(() => ds.CheckConstantValue("11", chain, tag, t.Gain, null));
        }

        [Theory]
        [InlineData("Gain", "10")]   // limits are inclusive
        [InlineData("Mode", "2")]    // enum member
        [InlineData("Level", "0")]
        [InlineData("Sel", "4")]
        public void CheckValue_InsideRules_IsAccepted(string property, string value)
        {
            var (t, ds, chain, tag) = NewProject();
            var log = new RecordingLog();
            var templ = (CustomTemplProperty)Find(t, property);

            // An accepted value keeps the type the template declares for it and prints back as the
            // same text it was given.
            if (templ is TemplConstant c)
            {
                ConstantValue v = ds.CheckConstantValue(value, chain, tag, templ, log);
                Assert.Equal(c.ConstantType.ConstantType, v.ConstType);
                Assert.Equal(value, Convert.ToString(v));
            }
            else
            {
                DataValue v = ds.CheckDataValue(value, chain, tag, templ, log);
                Assert.Equal(((TemplParam)templ).ParamType.ValueType, v.DataType);
                Assert.Equal(value, Convert.ToString(v));
            }
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void CheckDataValue_VariantParameter_TakesTypeFromReferencedConstant()
        {
            var (t, ds, chain, tag) = NewProject();
            // The Kind constant is added by hand with a generated ID and set to the Float value
            // type. The T:[3] rule on Value then reads its type from that constant.
            chain.Constants.Add(new Constant
            {
                ID = ds.GenerateConstantID(chain), Tag = tag, TemplProperty = t.Kind,
                Value = new ConstantValue((byte)ValueTypes.Float, ConstantTypes.ValueType)
            });

            // The text 2 is read as a Float, 2f, not as the Variant type of the template.
            DataValue v = ds.CheckDataValue("2", chain, tag, t.Value, new RecordingLog());

            Assert.Equal(ValueTypes.Float, v.DataType);
            Assert.Equal(2f, Convert.ToSingle(v));
        }

        [Fact]
        public void PropertyToString_BitMaskConstant_ShowsHexOfTypeWidth()
        {
            var (t, ds, _, _) = NewProject();

            // Mask is a UInt16 with B, so 5 is written with four hex digits. Gain has no B rule
            // and shows -5 in decimal.
            Assert.Equal("0x0005", ds.PropertyToString(t.Mask, new ConstantValue(5, ConstantTypes.UInt16)));
            Assert.Equal("-5", ds.PropertyToString(t.Gain, new ConstantValue(-5, ConstantTypes.Int16)));
        }

        // ------------------------------------------------------------------ conversions

        [Theory]
        [InlineData("255", ConstantTypes.Byte, "Byte:255")]
        [InlineData("-1", ConstantTypes.UInt16, "OverflowException")]
        [InlineData("5", ConstantTypes.Bool, "Int32:1")]
        [InlineData("4", ConstantTypes.ValueType, "Byte:4")]
        [InlineData("5", ConstantTypes.ValueType, "DataObjectException")]
        [InlineData("1.5", ConstantTypes.Float, "Single:1.5")]
        [InlineData("x", ConstantTypes.Int32, "FormatException")]
        public void ConstantValue_ConvertsToItsType(string value, ConstantTypes type, string expected)
        {
            // Bool turns any nonzero number into Int32 1, and ValueType takes 4 but refuses 5. The
            // 1.5 case parses because Outcome uses the invariant culture.
            Assert.Equal(expected, Outcome(() => ConstantValue.ConvertToType(value, type)));
        }

        [Theory]
        [InlineData("7", ValueTypes.Discret, "Int32:1")]
        [InlineData("-1", ValueTypes.Unsigned, "OverflowException")]
        [InlineData("3000000000", ValueTypes.Integer, "OverflowException")]
        [InlineData("2.5", ValueTypes.Float, "Single:2.5")]
        [InlineData("7", ValueTypes.Variant, "UInt32:7")]
        public void DataValue_ConvertsToItsType(string value, ValueTypes type, string expected)
        {
            // Discret gives Int32 1 for 7, and 3000000000 is too large for Integer. Variant yields
            // a UInt32.
            Assert.Equal(expected, Outcome(() => DataValue.ConvertToType(value, type)));
        }
    }
}
