/*
 * Turns enum types into lists of their members paired with readable text for binding.
 * EnumDescriptionAttribute attaches text to an enum field, and GetDescription reads it back,
 * falling back to the member name. Each list builder walks Enum.GetValues and pairs every member
 * with that description. ToList gives name and description pairs, ToList<T> gives converted value
 * and description pairs, and ToExtendedList<T> gives triplets of member, converted value and
 * description. Each builder rejects a null or non-enum type before it builds anything.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace RenreNor.Core
{

	namespace EnumBinder
	{
    #region Extended list

    /// <summary>
    /// Holds three related values that only the constructor sets and that are exposed read-only.
    /// </summary>
    [Serializable]
    public struct KeyValueTriplet<TKey, TNumericKey, TValue>
    {
      private TKey key;
      private TValue value;
      private TNumericKey numericKey;

      public TKey Key => key;
      public TNumericKey NumericKey => numericKey;
      public TValue Value => value;

      public KeyValueTriplet(TKey key, TNumericKey numericKey, TValue value)
      {
        this.key = key;
        this.value = value;
        this.numericKey = numericKey;
      }

      /// <summary>
      /// Builds "[key, numericKey, value]" and leaves out any null part while keeping the
      /// separators, e.g. "[Red, 1, Bright red]" or "[Red, , ]".
      /// </summary>
      public override string ToString()
      {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append('[');
        if (Key != null)
          sb.Append(Key.ToString());
        sb.Append(", ");
        if (NumericKey != null)
          sb.Append(NumericKey.ToString());
        sb.Append(", ");
        if (Value != null)
          sb.Append(Value.ToString());
        sb.Append(']');
        return sb.ToString();
      }
    } 
    #endregion

		/// <summary>
		/// AllowMultiple = false limits a field to one description, which is why GetDescription
		/// reads only the first element.
		/// </summary>
		[AttributeUsage(AttributeTargets.Enum|AttributeTargets.Field, AllowMultiple = false)]
		public sealed class EnumDescriptionAttribute : Attribute
		{
			private string description;

			public string Description => description;

			public EnumDescriptionAttribute(string description)
			{
				this.description = description;
			}
		}

		public static class EnumHelper
		{
			public static string GetDescription(Enum value)
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				// The member's name is also the name of the enum field that carries the attribute.
				string description = value.ToString();
				FieldInfo fieldInfo = value.GetType().GetField(description);
				// Inherited attributes are not searched. With no attribute, the name itself is
				// returned.
				EnumDescriptionAttribute[] attributes = ((EnumDescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(EnumDescriptionAttribute), false));

				if (attributes!=null && attributes.Length>0) {
					description = attributes[0].Description;
				}

				return description;
			}

      [EditorBrowsable(EditorBrowsableState.Advanced)]
      public static IList ToExtendedList<T>(Type type)
      {
        if (type == null) {
          throw new ArgumentNullException("type");
        }

        if (!type.IsEnum) {
          throw new ArgumentException("Argument not an enum", "type");
        }

        ArrayList list = new ArrayList();
        // Enum.GetValues returns members sorted by their underlying values, so each list comes out
        // in that order rather than declaration order.
        Array enumValues = Enum.GetValues(type);

        foreach (Enum value in enumValues) {
          // Convert.ChangeType turns the boxed member into T. For example, with T = int a member
          // declared as 2 gives 2. A T the value can't convert to makes the call throw.
          list.Add(new KeyValueTriplet<Enum, T, string>(value, (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture), GetDescription(value)));
				}

        return list;
      }

			public static List<KeyValuePair<string, string>> ToList(Type type)
			{
				if (type == null)
				{
					throw new ArgumentNullException("type");
				}

				if (!type.IsEnum)
				{
					throw new ArgumentException("Argument not an enum", "type");
				}

				List<KeyValuePair<string,string>> list = new List<KeyValuePair<string,string>>();
				Array enumValues = Enum.GetValues(type);

				foreach (Enum value in enumValues)
				{
					// The key is the member name, the same text ToString gives.
					list.Add(new KeyValuePair<string, string>(value.ToString(), GetDescription(value)));
				}

				return list;
			}

			[EditorBrowsable(EditorBrowsableState.Advanced)]
			public static IList ToList<T>(Type type)
			{
				if (type == null)
				{
					throw new ArgumentNullException("type");
				}

				if (!type.IsEnum)
				{
					throw new ArgumentException("Argument not an enum", "type");
				}

				ArrayList list = new ArrayList();
				Array enumValues = Enum.GetValues(type);

				foreach (Enum value in enumValues)
				{
					// Uses the same conversion as ToExtendedList but drops the member itself.
					list.Add(new KeyValuePair<T, string>((T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture), GetDescription(value)));
				}

				return list;
			}
		}
	}
}
