/*
 * Extension helpers: a key check for LitJson objects and a compact integer formatter used by the
 * UI text bindings.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Tools
{
    public static class ExtendTool
    {
        /// <summary>
        /// Returns false for null or non-object JSON instead of throwing, so it can be called on
        /// any node.
        /// </summary>
        public static bool IsContainsKey(this JsonData data, string key)
        {
            if (data == null) return false;
            if (!data.IsObject) return false;
            return ((IDictionary)data).Contains(key);
        }

        /// <summary>
        /// 转化为有带截断的K或K以下的字符串格式
        /// </summary>
        public static string ToNstringCutPoint(this int number)
        {
            string result;
            // Above 10000 the value is shown in whole thousands using integer division: 12345 → 12
            // → "12K". Exactly 10000 stays as "10,000".
            if (number > 10000)
            {
                result = $"{CutPoint(number / 1000)}K";
            }
            else
            {
                result = CutPoint(number);
            }
            return result;
        }


        static string CutPoint(int n)
        {
            // N1 adds group separators and one decimal place. Dropping the last two characters
            // removes the separator and that digit: 1234 → "1,234.0" → "1,234". This relies on a
            // one-character decimal separator in the current culture.
            string value = n.ToString("N1");
            value = value.Remove(value.Length - 2, 2);
            return value;
        }
    }
}
