/*
 * Stand-in for the game: production bills, their recipes and their dialog, in the shape the mod
 * calls them. The game's own defs (repeat modes, store modes, message types, sounds) are made in
 * the DefOf classes. Methods that the mod patches with Harmony are kept from inlining.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using StandIn;
using UnityEngine;
using Verse;

namespace RimWorld
{
    internal static class CoreDefs
    {
        /// <summary>
        /// The game builds these defs from its Core XML and fills the DefOf fields after loading;
        /// here each def is made and registered when its DefOf class is initialized.
        /// </summary>
        internal static T Add<T>(T def) where T : Def
        {
            DefDatabase<T>.Add(def);
            return def;
        }
    }

    public class BillRepeatModeDef : Def { public int listOrder; }
    public class BillStoreModeDef : Def { public int listOrder; }
    public class MessageTypeDef : Def { }
    public class SkillDef : Def { }

    public static class BillRepeatModeDefOf
    {
        public static BillRepeatModeDef RepeatCount = CoreDefs.Add(new BillRepeatModeDef { defName = "RepeatCount", label = "do X times", listOrder = 10 });
        public static BillRepeatModeDef TargetCount = CoreDefs.Add(new BillRepeatModeDef { defName = "TargetCount", label = "do until you have X", listOrder = 20 });
        public static BillRepeatModeDef Forever = CoreDefs.Add(new BillRepeatModeDef { defName = "Forever", label = "do forever", listOrder = 30 });
    }

    public static class BillStoreModeDefOf
    {
        public static BillStoreModeDef DropOnFloor = CoreDefs.Add(new BillStoreModeDef { defName = "DropOnFloor", label = "drop on floor", listOrder = 10 });
        public static BillStoreModeDef BestStockpile = CoreDefs.Add(new BillStoreModeDef { defName = "BestStockpile", label = "take to best stockpile", listOrder = 20 });
        public static BillStoreModeDef SpecificStockpile = CoreDefs.Add(new BillStoreModeDef { defName = "SpecificStockpile", label = "take to {0}", listOrder = 30 });
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef RejectInput = CoreDefs.Add(new MessageTypeDef { defName = "RejectInput" });
    }

    public static class SoundDefOf
    {
        public static SoundDef Click = CoreDefs.Add(new SoundDef { defName = "Click" });
        public static SoundDef DragSlider = CoreDefs.Add(new SoundDef { defName = "DragSlider" });
    }

    public enum ToStringStyle { FloatTwo, PercentZero }
    public enum QualityCategory { Awful, Poor, Normal, Good, Excellent, Masterwork, Legendary }

    public struct IntRange
    {
        public int min, max;
        public IntRange(int min, int max) { this.min = min; this.max = max; }
        public override string ToString() => min + "~" + max;
        public static IntRange FromString(string s) { string[] p = s.Split('~'); return new IntRange(int.Parse(p[0]), int.Parse(p[1])); }
    }

    public struct FloatRange
    {
        public float min, max;
        public static FloatRange ZeroToOne => new FloatRange(0f, 1f);
        public FloatRange(float min, float max) { this.min = min; this.max = max; }
        public override string ToString() => min.ToString(CultureInfo.InvariantCulture) + "~" + max.ToString(CultureInfo.InvariantCulture);
        public static FloatRange FromString(string s)
        {
            string[] p = s.Split('~');
            return new FloatRange(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture));
        }
    }

    public struct QualityRange
    {
        public QualityCategory min, max;
        public static QualityRange All => new QualityRange(QualityCategory.Awful, QualityCategory.Legendary);
        public QualityRange(QualityCategory min, QualityCategory max) { this.min = min; this.max = max; }
        public override string ToString() => min + "~" + max;
        public static QualityRange FromString(string s)
        {
            string[] p = s.Split('~');
            return new QualityRange((QualityCategory)Enum.Parse(typeof(QualityCategory), p[0]), (QualityCategory)Enum.Parse(typeof(QualityCategory), p[1]));
        }
    }

    public class CompQuality : ThingComp { }
    public class Precept_ThingStyle { }
    public class ThingDefCountClass { public ThingDef thingDef; public int count = 1; }
    public class SkillRequirement { public SkillDef skill; public int minLevel; }
    public class IngredientCount { public ThingFilter filter = new ThingFilter(); public float count = 1f; }

    public class IngredientValueGetter
    {
        public string BillRequirementsDescription(RecipeDef r, IngredientCount ing) => ing.count + " " + ing.filter.Summary;
    }

    public class ThingFilter
    {
        private readonly HashSet<ThingDef> allowed = new HashSet<ThingDef>();
        public void SetAllow(ThingDef def, bool allow) { if (allow) allowed.Add(def); else allowed.Remove(def); }
        public bool Allows(ThingDef def) => allowed.Contains(def);
        public void CopyAllowancesFrom(ThingFilter other) { allowed.Clear(); allowed.UnionWith(other.allowed); }
        public string Summary => string.Join(", ", allowed.Select(d => d.label));
    }

    public interface ISlotGroup
    {
        string GroupLabel { get; }
    }

    /// <summary>A stockpile of the map; it takes any thing.</summary>
    public class SlotGroup : ISlotGroup
    {
        public string GroupLabel { get; set; }
        public static string GetGroupLabel(ISlotGroup group) => group?.GroupLabel;
    }

    public class RecipeWorker
    {
        public RecipeDef recipe;
        public virtual void Notify_IterationCompleted(Pawn billDoer, List<Thing> ingredients) { }
    }

    /// <summary>Counts the things of the recipe's one product that lie on the bill's map.</summary>
    public class RecipeWorkerCounter
    {
        public RecipeDef recipe;
        public bool CanCountProducts(Bill_Production bill) => recipe.products.Count == 1;
        /// <summary>
        /// Sums every stack of the product on the map, unlike the game, whose counter also applies
        /// the bill's hit point and quality ranges, its tainted, stuff and equipped settings and
        /// its include stockpile; none of those settings change the count here.
        /// </summary>
        public int CountProducts(Bill_Production bill) =>
            bill.Map?.listerThings.ThingsOfDef(recipe.products[0].thingDef).Sum(t => t.stackCount) ?? 0;
        public string ProductsDescription(Bill_Production bill) => null;
        /// <summary>
        /// Always true here, while the game checks whether the stockpile's settings accept the
        /// product.
        /// </summary>
        public bool CanPossiblyStore(Bill_Production bill, ISlotGroup slotGroup) => true;
    }

    public class RecipeDef : Def
    {
        public Type workerClass = typeof(RecipeWorker), workerCounterClass = typeof(RecipeWorkerCounter);
        public List<ThingDefCountClass> products = new List<ThingDefCountClass>();
        public List<IngredientCount> ingredients = new List<IngredientCount>();
        public List<SkillRequirement> skillRequirements;
        public SkillDef workSkill;
        public ThingDef unfinishedThingDef;
        public float workAmount = 600f;
        public int targetCountAdjustment = 1;
        private RecipeWorker workerInt;
        private RecipeWorkerCounter workerCounterInt;

        public RecipeWorker Worker => workerInt ??= MakeWorker<RecipeWorker>(workerClass);
        public RecipeWorkerCounter WorkerCounter => workerCounterInt ??= MakeWorker<RecipeWorkerCounter>(workerCounterClass);
        private T MakeWorker<T>(Type type) where T : class
        {
            object worker = Activator.CreateInstance(type);
            type.GetField("recipe").SetValue(worker, this);
            return (T)worker;
        }

        public ThingDef ProducedThingDef => products.Count == 1 ? products[0].thingDef : null;
        public bool UsesUnfinishedThing => unfinishedThingDef != null;
        /// <summary>
        /// Ignores stuff and always returns workAmount, while the game falls back to the product's
        /// work-to-make stat when workAmount is negative.
        /// </summary>
        public float WorkAmountTotal(ThingDef stuff) => workAmount;
        public IngredientValueGetter IngredientValueGetter { get; } = new IngredientValueGetter();
        public string MinSkillString => string.Join("\n", skillRequirements.Select(s => "   " + s.skill.label + ": " + s.minLevel));
    }

    public interface IBillGiver
    {
        Map Map { get; }
        BillStack BillStack { get; }
    }

    public class Building_WorkTable : Thing, IBillGiver
    {
        public BillStack billStack;
        public Building_WorkTable() { billStack = new BillStack(this); }
        public BillStack BillStack => billStack;
        Map IBillGiver.Map => Map;
    }

    public class BillStack : IEnumerable<Bill>
    {
        public IBillGiver billGiver;
        private readonly List<Bill> bills = new List<Bill>();
        public BillStack(IBillGiver giver) { billGiver = giver; }
        public List<Bill> Bills => bills;
        public int Count => bills.Count;
        public Bill this[int index] => bills[index];

        public void AddBill(Bill bill)
        {
            bill.billStack = this;
            bills.Add(bill);
        }

        public IEnumerator<Bill> GetEnumerator() => bills.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => bills.GetEnumerator();
    }

    public abstract class Bill : IExposable
    {
        public RecipeDef recipe;
        public Precept_ThingStyle precept;
        public BillStack billStack;
        public string label;
        public bool suspended;
        public ThingFilter ingredientFilter = new ThingFilter();
        public float ingredientSearchRadius = 999f;
        public IntRange allowedSkillRange = new IntRange(0, 20);
        private Pawn pawnRestriction;
        public bool slavesOnly, mechsOnly, nonMechsOnly;

        public Bill() { }

        public Bill(RecipeDef recipe, Precept_ThingStyle precept = null)
        {
            this.recipe = recipe;
            this.precept = precept;
            // Allows each ThingDef that any ingredient's filter allows, while the game copies the
            // recipe's default ingredient filter.
            foreach (IngredientCount ing in recipe.ingredients)
                foreach (ThingDef def in DefDatabase<ThingDef>.AllDefs.Where(ing.filter.Allows))
                    ingredientFilter.SetAllow(def, true);
        }

        public Map Map => billStack?.billGiver?.Map;
        public string LabelCap => (label ?? recipe.label).CapitalizeFirst();
        public Pawn PawnRestriction => pawnRestriction;
        public bool SlavesOnly => slavesOnly;
        public bool MechsOnly => mechsOnly;
        public bool NonMechsOnly => nonMechsOnly;
        public void SetPawnRestriction(Pawn pawn) => pawnRestriction = pawn;

        public virtual bool ShouldDoNow() => !suspended;
        public virtual void Notify_IterationCompleted(Pawn billDoer, List<Thing> ingredients) => recipe.Worker.Notify_IterationCompleted(billDoer, ingredients);
        protected virtual void DoConfigInterface(Rect rect, Color baseColor) { }
        protected virtual string StatusString => null;
        protected virtual float StatusLineMinHeight => 0f;
        public virtual void DoStatusLineInterface(Rect rect) { }

        /// <summary>Draws the bill's row in its bill stack.</summary>
        public Rect DoInterface(float x, float y, float width, int index)
        {
            // No GUI group is begun, so the label and buttons below sit at fixed window
            // coordinates whatever x and y are; the game draws the row inside a group at x, y,
            // together with its background and its reorder and delete buttons.
            var rect = new Rect(x, y, width, 53f + StatusLineMinHeight);
            Widgets.Label(new Rect(28f, 0f, width - 48f, 20f), LabelCap);
            DoConfigInterface(new Rect(0f, 0f, width, rect.height), Color.white);
            if (!StatusString.NullOrEmpty())
                Widgets.Label(new Rect(28f, 53f, width, 20f), StatusString);
            DoStatusLineInterface(new Rect(0f, 53f, width, StatusLineMinHeight));
            return rect;
        }

        public virtual void ExposeData()
        {
            // Only these fields are saved here, while the game also saves the ingredient filter
            // and the pawn restriction, so after a load they keep their defaults.
            Scribe_Defs.Look(ref recipe, "recipe");
            Scribe_Values.Look(ref label, "label");
            Scribe_Values.Look(ref suspended, "suspended");
            Scribe_Values.Look(ref ingredientSearchRadius, "ingredientSearchRadius", 999f);
            Scribe_Values.Look(ref allowedSkillRange, "allowedSkillRange", new IntRange(0, 20));
        }

        public virtual Bill Clone()
        {
            var bill = (Bill)Activator.CreateInstance(GetType());
            bill.recipe = recipe;
            bill.precept = precept;
            bill.label = label;
            bill.suspended = suspended;
            bill.ingredientFilter.CopyAllowancesFrom(ingredientFilter);
            bill.ingredientSearchRadius = ingredientSearchRadius;
            bill.allowedSkillRange = allowedSkillRange;
            bill.pawnRestriction = pawnRestriction;
            return bill;
        }
    }

    public class Bill_Production : Bill
    {
        public BillRepeatModeDef repeatMode = BillRepeatModeDefOf.RepeatCount;
        public int repeatCount = 1, targetCount = 10, unpauseWhenYouHave = 5;
        public bool pauseWhenSatisfied, includeEquipped = true, includeTainted, limitToAllowedStuff, paused;
        public FloatRange hpRange = FloatRange.ZeroToOne;
        public QualityRange qualityRange = QualityRange.All;
        private BillStoreModeDef storeMode = BillStoreModeDefOf.BestStockpile;
        private ISlotGroup storeGroup, includeGroup;

        public Bill_Production() { }
        public Bill_Production(RecipeDef recipe, Precept_ThingStyle precept = null) : base(recipe, precept) { }

        public BillStoreModeDef GetStoreMode() => storeMode;
        public ISlotGroup GetSlotGroup() => storeGroup;
        public ISlotGroup GetIncludeSlotGroup() => includeGroup;
        public void SetIncludeGroup(ISlotGroup group) => includeGroup = group;

        public void SetStoreMode(BillStoreModeDef mode, ISlotGroup group = null)
        {
            storeMode = mode;
            storeGroup = group;
        }

        public virtual string RepeatInfoText
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (repeatMode == BillRepeatModeDefOf.Forever) return "Forever".Translate();
                if (repeatMode == BillRepeatModeDefOf.RepeatCount) return repeatCount + "x";
                if (repeatMode == BillRepeatModeDefOf.TargetCount) return recipe.WorkerCounter.CountProducts(this) + "/" + targetCount;
                throw new InvalidOperationException("Unknown repeat mode " + repeatMode);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ShouldDoNow()
        {
            if (repeatMode != BillRepeatModeDefOf.TargetCount) paused = false;
            if (suspended) return false;
            if (repeatMode == BillRepeatModeDefOf.Forever) return true;
            if (repeatMode == BillRepeatModeDefOf.RepeatCount) return repeatCount > 0;
            if (repeatMode == BillRepeatModeDefOf.TargetCount)
            {
                int count = recipe.WorkerCounter.CountProducts(this);
                if (pauseWhenSatisfied && count >= targetCount) paused = true;
                if (count <= unpauseWhenYouHave || !pauseWhenSatisfied) paused = false;
                return !paused && count < targetCount;
            }
            throw new InvalidOperationException("Unknown repeat mode " + repeatMode);
        }

        public override void Notify_IterationCompleted(Pawn billDoer, List<Thing> ingredients)
        {
            if (repeatMode == BillRepeatModeDefOf.RepeatCount && repeatCount > 0)
                repeatCount--;
            base.Notify_IterationCompleted(billDoer, ingredients);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual Window GetBillDialog() => new Dialog_BillConfig(this, ((Thing)billStack.billGiver).Position);

        protected override void DoConfigInterface(Rect baseRect, Color baseColor)
        {
            GUI.color = new Color(1f, 1f, 1f, 0.65f);
            Widgets.Label(new Rect(28f, 32f, 100f, 30f), RepeatInfoText);
            GUI.color = baseColor;
            var row = new WidgetRow(baseRect.xMax, baseRect.y + 29f, UIDirection.LeftThenUp);
            if (row.ButtonText("Details".Translate() + "..."))
                Find.WindowStack.Add(GetBillDialog());
            if (row.ButtonText(repeatMode.LabelCap.Resolve().PadRight(20)))
                BillRepeatModeUtility.MakeConfigFloatMenu(this);
            if (row.ButtonIcon(TexButton.Plus)) Adjust(GenUI.CurrentAdjustmentMultiplier());
            if (row.ButtonIcon(TexButton.Minus)) Adjust(-GenUI.CurrentAdjustmentMultiplier());
        }

        private void Adjust(int steps)
        {
            if (repeatMode == BillRepeatModeDefOf.RepeatCount) repeatCount = Mathf.Max(0, repeatCount + steps);
            else if (repeatMode == BillRepeatModeDefOf.TargetCount) targetCount = Mathf.Max(0, targetCount + steps * recipe.targetCountAdjustment);
        }

        protected override string StatusString => paused ? " " + "Paused".Translate() : "";
        protected override float StatusLineMinHeight => paused ? 24f : 0f;

        public override void DoStatusLineInterface(Rect rect)
        {
            if (paused && new WidgetRow(rect.xMax, rect.y, UIDirection.LeftThenUp).ButtonText("Unpause".Translate()))
                paused = false;
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Defs.Look(ref repeatMode, "repeatMode");
            Scribe_Values.Look(ref repeatCount, "repeatCount", 1);
            Scribe_Values.Look(ref targetCount, "targetCount", 10);
            Scribe_Values.Look(ref pauseWhenSatisfied, "pauseWhenSatisfied");
            Scribe_Values.Look(ref unpauseWhenYouHave, "unpauseWhenYouHave", 5);
            Scribe_Values.Look(ref includeEquipped, "includeEquipped", true);
            Scribe_Values.Look(ref includeTainted, "includeTainted");
            Scribe_Values.Look(ref hpRange, "hpRange", FloatRange.ZeroToOne);
            Scribe_Values.Look(ref qualityRange, "qualityRange", QualityRange.All);
            Scribe_Values.Look(ref limitToAllowedStuff, "limitToAllowedStuff");
            Scribe_Values.Look(ref paused, "paused");
            // The store and include stockpiles are not saved here, while the game saves them as
            // references; after a load both are null.
            Scribe_Defs.Look(ref storeMode, "storeMode");
        }

        public override Bill Clone()
        {
            var bill = (Bill_Production)base.Clone();
            bill.repeatMode = repeatMode;
            bill.repeatCount = repeatCount;
            bill.targetCount = targetCount;
            bill.pauseWhenSatisfied = pauseWhenSatisfied;
            bill.unpauseWhenYouHave = unpauseWhenYouHave;
            bill.includeEquipped = includeEquipped;
            bill.includeTainted = includeTainted;
            bill.hpRange = hpRange;
            bill.qualityRange = qualityRange;
            bill.limitToAllowedStuff = limitToAllowedStuff;
            bill.paused = paused;
            bill.storeMode = storeMode;
            bill.storeGroup = storeGroup;
            bill.includeGroup = includeGroup;
            return bill;
        }
    }

    public class UnfinishedThing : Thing
    {
        public Bill_ProductionWithUft BoundBill;
    }

    public class Bill_ProductionWithUft : Bill_Production
    {
        private UnfinishedThing boundUftInt;

        public Bill_ProductionWithUft() { }
        public Bill_ProductionWithUft(RecipeDef recipe, Precept_ThingStyle precept = null) : base(recipe, precept) { }

        public UnfinishedThing BoundUft => boundUftInt;

        public void SetBoundUft(UnfinishedThing value)
        {
            boundUftInt = value;
            value.BoundBill = this;
        }

        public void ClearBoundUft()
        {
            if (boundUftInt != null && boundUftInt.BoundBill == this) boundUftInt.BoundBill = null;
            boundUftInt = null;
        }

        public override void Notify_IterationCompleted(Pawn billDoer, List<Thing> ingredients)
        {
            ClearBoundUft();
            base.Notify_IterationCompleted(billDoer, ingredients);
        }
    }

    public static class BillUtility
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Bill MakeNewBill(this RecipeDef recipe, Precept_ThingStyle precept = null) =>
            recipe.UsesUnfinishedThing ? new Bill_ProductionWithUft(recipe, precept) : new Bill_Production(recipe, precept);
    }

    public static class BillRepeatModeUtility
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MakeConfigFloatMenu(Bill_Production bill)
        {
            var options = new List<FloatMenuOption>
            {
                new FloatMenuOption(BillRepeatModeDefOf.RepeatCount.LabelCap, () => bill.repeatMode = BillRepeatModeDefOf.RepeatCount),
                new FloatMenuOption(BillRepeatModeDefOf.TargetCount.LabelCap, () =>
                {
                    if (!bill.recipe.WorkerCounter.CanCountProducts(bill))
                        Messages.Message("RecipeCannotHaveTargetCount".Translate(), MessageTypeDefOf.RejectInput, false);
                    else
                        bill.repeatMode = BillRepeatModeDefOf.TargetCount;
                }),
                new FloatMenuOption(BillRepeatModeDefOf.Forever.LabelCap, () => bill.repeatMode = BillRepeatModeDefOf.Forever),
            };
            Find.WindowStack.Add(new FloatMenu(options));
        }
    }

    public static class BillDialogUtility
    {
        /// <summary>Any worker, then each pawn on the bill's map.</summary>
        public static IEnumerable<Widgets.DropdownMenuElement<Pawn>> GetPawnRestrictionOptionsForBill(Bill bill)
        {
            yield return new Widgets.DropdownMenuElement<Pawn> { option = new FloatMenuOption("AnyWorker".Translate(), () => bill.SetPawnRestriction(null)) };
            // Every pawn on the map is offered here, while the game offers only the player's own
            // pawns.
            foreach (Pawn pawn in bill.Map?.listerThings.AllThings.OfType<Pawn>() ?? Enumerable.Empty<Pawn>())
                yield return new Widgets.DropdownMenuElement<Pawn> { option = new FloatMenuOption(pawn.LabelShortCap, () => bill.SetPawnRestriction(pawn)), payload = pawn };
        }
    }

    public class Dialog_BillConfig : Window
    {
        protected Bill_Production bill;
        private IntVec3 billGiverPos;
        private string repeatCountEditBuffer, targetCountEditBuffer;

        public Dialog_BillConfig(Bill_Production bill, IntVec3 billGiverPos)
        {
            this.bill = bill;
            this.billGiverPos = billGiverPos;
            forcePause = true;
            doCloseX = true;
            doCloseButton = true;
        }

        public override Vector2 InitialSize => new Vector2(800f, 634f);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void DoWindowContents(Rect inRect)
        {
            // Draws only the repeat settings, the suspend toggle and a two-line ingredient pane;
            // the game's dialog also holds the store mode, the worker and skill range settings and
            // an editable ingredient filter.
            Widgets.Label(new Rect(40f, 0f, 400f, 34f), bill.LabelCap);
            var ls = new Listing_Standard();
            ls.Begin(new Rect(0f, 50f, inRect.width / 2f, inRect.height - 50f));
            if (ls.ButtonText(bill.repeatMode.LabelCap))
                BillRepeatModeUtility.MakeConfigFloatMenu(bill);
            if (bill.repeatMode == BillRepeatModeDefOf.RepeatCount)
            {
                ls.Label("RepeatCount".Translate(bill.repeatCount));
                ls.IntEntry(ref bill.repeatCount, ref repeatCountEditBuffer);
            }
            else if (bill.repeatMode == BillRepeatModeDefOf.TargetCount)
            {
                ls.Label("CurrentlyHave".Translate() + ": " + bill.recipe.WorkerCounter.CountProducts(bill) + " / " + bill.targetCount);
                ls.IntEntry(ref bill.targetCount, ref targetCountEditBuffer, bill.recipe.targetCountAdjustment);
                ls.CheckboxLabeled("PauseWhenSatisfied".Translate(), ref bill.pauseWhenSatisfied);
            }
            if (ls.ButtonText(bill.suspended ? "Suspended".Translate() : "NotSuspended".Translate()))
                bill.suspended = !bill.suspended;
            ls.End();
            float y = 50f;
            DoIngredientConfigPane(inRect.width / 2f, ref y, inRect.width / 2f, inRect.height - 50f);
        }

        protected void DoIngredientConfigPane(float x, ref float y, float width, float height)
        {
            Widgets.Label(new Rect(x, y, width, 24f), "IngredientSearchRadius".Translate() + ": " + bill.ingredientSearchRadius);
            y += 24f;
            Widgets.Label(new Rect(x, y, width, 24f), bill.ingredientFilter.Summary);
            y += 24f;
        }

        private IEnumerable<Widgets.DropdownMenuElement<Pawn>> GeneratePawnRestrictionOptions() =>
            BillDialogUtility.GetPawnRestrictionOptionsForBill(bill);

        /// <summary>One option a stockpile of the bill's map.</summary>
        private void FillOutputDropdownOptions(ref List<FloatMenuOption> opts, string prefix, Action<ISlotGroup> selected)
        {
            foreach (ISlotGroup group in bill.Map?.slotGroups ?? new List<ISlotGroup>())
                opts.Add(new FloatMenuOption(string.Format(prefix, group.GroupLabel), () => selected(group)));
        }
    }

    public class Dialog_RenameBill : Window
    {
        private readonly Bill bill;
        private string curName;

        public Dialog_RenameBill(Bill bill)
        {
            this.bill = bill;
            curName = bill.LabelCap;
        }

        public override void DoWindowContents(Rect inRect)
        {
            Widgets.Label(inRect, "Rename".Translate());
            curName = Widgets.TextField(inRect, curName);
            if (Widgets.ButtonText(inRect, "OK".Translate()))
            {
                bill.label = curName;
                Close();
            }
        }
    }
}
