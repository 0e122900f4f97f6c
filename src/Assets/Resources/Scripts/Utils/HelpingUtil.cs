/*
 * Static helpers for UI text and scene lookups. They pick word endings by number, split and join
 * delimited strings, and find scene objects and their components, logging anything missing. They
 * also narrow doubles to floats without infinities, parse hex colours and wrap text in rich-text
 * colour tags shaded between red and green. They also indent message lines with tabs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EasyMobile.Internal;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Resources.Scripts.Utils
{
    public class HelpingUtil
    {
        public static string getCorrectPostfix(int number, string end1, string end234, string end056789)
        {
            // Numbers whose last two digits are 11 to 19 always take the third ending, so 112
            // gives end056789 even though its last digit is 2.
            if (number % 100 >= 11 && number % 100 <= 19)
            {
                return end056789;
            }

            // Otherwise the last digit decides: 21 gives end1, 23 gives end234, 25 gives
            // end056789.
            int lastDigit = number % 10;
            if (lastDigit == 1)
            {
                return end1;
            }

            if (lastDigit == 2 || lastDigit == 3 || lastDigit == 4)
            {
                return end234;
            }

            return end056789;
        }

        public static List<string> splitStringToList(string str, char separator)
        {
            // A null string yields an empty list, while an empty string yields a list holding one
            // empty string, as String.Split does.
            return str == null ? new List<string>() : str.Split(separator).ToList();
        }

        public static string groupListToString(List<string> list, char separator)
        {
            // Joins with the same single-character separator, so it reverses splitStringToList for
            // lists whose items contain no separator.
            return string.Join(separator.ToString(), list);
        }

        public static GameObject findObjectOrLogError(string name, bool logError)
        {
            var gameObj = GameObject.Find(name);
            // A missing object is logged only when logError is set; the null is returned either
            // way.
            if (gameObj == null && logError)
            {
                SimpleLogger.Error("Not found object with name: " + name);
            }

            return gameObj;
        }

        public static T findObjectAndGetComponent<T>(string name, bool logIfError = false) where T : Component
        {
            var gameObj = findObjectOrLogError(name, logIfError);
            // A missing object returns null, logged only if logIfError is set, but a found object
            // lacking the component is always logged.
            if (gameObj != null)
            {
                T comp = gameObj.GetComponent<T>();
                if (comp == null)
                {
                    SimpleLogger.Error("Not found component with type: " + typeof(T) + ", on object: " + name);
                }

                return comp;
            }

            return null;
        }

        public static float doubleToFloat(double dValue)
        {
            // Convert.ToSingle turns doubles beyond float range into infinities, so those are
            // clamped to the largest or most negative float; for example 1e39 returns
            // Single.MaxValue. NaN passes through unchanged.
            if (Single.IsPositiveInfinity(System.Convert.ToSingle(dValue)))
            {
                return Single.MaxValue;
            }

            if (Single.IsNegativeInfinity(System.Convert.ToSingle(dValue)))
            {
                return Single.MinValue;
            }

            return System.Convert.ToSingle(dValue);
        }

        //Convert Hex Colors to Color in Unity
        public static Color hexToColor(string hex)
        {
            // Both prefixes are stripped, so "0xFF8800" and "#FF8800" parse to r=255, g=136, b=0.
            // Alpha stays 255 unless exactly eight hex digits remain. Fewer than six characters
            // make Substring throw.
            hex = hex.Replace("0x", string.Empty);
            hex = hex.Replace("#", string.Empty);
            byte a = 255;
            byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
            if (hex.Length == 8)
            {
                a = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
            }

            return new Color32(r, g, b, a);
        }

        public static string simpleColor(string text, float coef)
        {
            var red = hexToColor("9A0200");
            var green = hexToColor("009A1B");
            // coef 0 gives the red end and 1 the green end; values in between blend linearly.
            var color = Color.Lerp(red, green, coef);
            return "<color=#" + ColorExt.ToRGBAHexString(color) + ">" + text + "</color>";
        }

        public static string simpleColor(string text, int value, int min, int max, Boolean revertColors=false)
        {
            var red = hexToColor("9A0200");
            var green = hexToColor("0E9600");

            Color color;

            if (!revertColors)
            {
                // The blend factor is value/max, with min only used as the exact-zero case; for
                // example value 5 and max 10 gives 0.5. revertColors swaps the ends, so high
                // values become red.
                color = Color.Lerp(red, green, value == min ? 0f : (value == max ? 1f : (float) value / (float) max));
            }
            else
            {
                color = Color.Lerp(green, red, value == min ? 0f : (value == max ? 1f : (float) value / (float) max));
            }
            return "<color=#" + ColorExt.ToRGBAHexString(color) + ">" + text + "</color>";
        }

        public static string addTabulatingAndRemoveEmptyFromEnd(string message)
        {
            if (message.Length == 0)
            {
                return string.Empty;
            }
            // A leading tab is added only when the text does not already start with one.
            string resultMessage = message[0] != '\t' ? "\t" : string.Empty;
            
            for (int i=0; i < message.Length; i++)
            {
                char m = message[i];
                resultMessage += m;
                // A tab follows each newline unless the next character is already a tab or the
                // newline is the last character.
                if (m == '\n' && i + 1 < message.Length && message[i + 1] != '\t')
                {
                    resultMessage += "\t";
                }
            }

            // Trimming drops the tabs added before trailing blank lines; for example "a\n\n"
            // builds "\ta\n\t\n" and returns "\ta".
            return resultMessage.TrimEnd('\t', ' ', '\n');
        }
    }
}
