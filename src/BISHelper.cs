/*
 * Lets the variable bill dialog run another mod's dialog prefix and postfix, found by type name
 * through reflection. Init records whether that mod is active, and the first CallPrefix or
 * CallPostfix then resolves both methods once. A caller passes the float state returned by
 * CallPrefix into CallPostfix, where -1 means the patch did not run. Any failure is logged as a
 * warning and swallowed.
 */
using System;
using System.Reflection;
using RimWorld;
using UnityEngine;
using Verse;

namespace BillVariables
{
    // 透過反射呼叫 BillIngredientSource 的 Prefix/Postfix，
    // 讓 BillVariables 的視窗也能觸發相同的 BIS 邏輯
    public static class BISHelper
    {
        public static bool BISActive { get; private set; }

        private static MethodInfo _prefixMI;
        private static MethodInfo _postfixMI;
        private static bool _resolved;

        public static void Init()
        {
            BISActive = ModsConfig.IsActive("Lk.billingredientsource");
            if (BISActive)
                Log.Message("[BillVariables] BillIngredientSource detected. Compatibility mode active.");
        }

        private static void Resolve()
        {
            if (_resolved) return;
            // The flag is set before the lookup, so a missing type is not searched for again; the
            // methods stay null and both calls return early.
            _resolved = true;
            var t = GenTypes.GetTypeInAnyAssembly("BillIngredientSource.Patch_Dialog_BillConfig_DoWindowContents");
            if (t != null)
            {
                _prefixMI  = t.GetMethod("Prefix",  BindingFlags.Public | BindingFlags.Static);
                _postfixMI = t.GetMethod("Postfix", BindingFlags.Public | BindingFlags.Static);
            }
        }

        // 呼叫 Prefix，回傳 float state（-1 表示不需要 Postfix）
        public static float CallPrefix(Dialog_BillConfig dialog, Rect inRect)
        {
            if (!BISActive) return -1f;
            Resolve();
            if (_prefixMI == null) return -1f;
            try
            {
                // If the prefix's third parameter is by-ref, reflection writes its new value back
                // into args[2]; otherwise the starting -1 comes back unchanged.
                object[] args = { dialog, inRect, -1f };
                _prefixMI.Invoke(null, args);
                return (float)args[2];
            }
            catch (Exception ex)
            {
                Log.Warning("[BillVariables] BIS Prefix failed: " + ex.Message);
                return -1f;
            }
        }

        public static void CallPostfix(Dialog_BillConfig dialog, Rect inRect, float state)
        {
            if (!BISActive) return;
            Resolve();
            if (_postfixMI == null) return;
            try
            {
                _postfixMI.Invoke(null, new object[] { dialog, inRect, state });
            }
            catch (Exception ex)
            {
                Log.Warning("[BillVariables] BIS Postfix failed: " + ex.Message);
            }
        }
    }
}
