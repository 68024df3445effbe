/*
 * Exposes the public static fields and properties of a given type as a key-value source, looking
 * each key up by reflection. Subclasses pass the type to the constructor. GetKeys lists field
 * names and then property names. GetValue reads one member by name and throws ArgumentException
 * when the name is missing, matches several members, or names a property that is unreadable or
 * indexed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GameCommon {
  public abstract class StaticConstsSource : KeyValueSource {
    Type constsClass;

    protected StaticConstsSource(Type constsClass) {
      this.constsClass = constsClass;
    }

    public override Object GetValue(string key) {
      MemberInfo[] members = constsClass.GetMember(key,
          MemberTypes.Property | MemberTypes.Field, BINDING_FLAGS);
      if (members == null || members.Length == 0) {
        throw new ArgumentException(String.Format(
              "Member {0} not found in class {1}", key, constsClass));
      }
      // Any name that matches more than one member is rejected instead of picking one.
      if (members.Length > 1) {
        throw new ArgumentException(String.Format(
              "Multiple members named {0} found in class {1}", key,
              constsClass));
      }
      MemberInfo member = members[0];
      if (member.MemberType == MemberTypes.Field) {
        FieldInfo field = (FieldInfo) member;
        // The target is null because only static members are bound.
        return field.GetValue(null);
      }
      if (member.MemberType == MemberTypes.Property) {
        PropertyInfo prop = (PropertyInfo) member;
        if (!prop.CanRead) {
          throw new ArgumentException(String.Format(
                "Property {0} of class {1} is not readable", key, constsClass));
        }
        // Indexed properties need index arguments, which a lookup by key alone cannot supply.
        if (prop.GetIndexParameters() != null &&
            prop.GetIndexParameters().Length > 0) {
          throw new ArgumentException(String.Format(
                "Indexed property {0} of class {1} not supported", key,
                constsClass));
        }
        return prop.GetValue(null, null);
      }
      throw new ArgumentException(String.Format(
            "Member {0} in class {1} is not a supported type", key,
            constsClass));
    }

    public override List<string> GetKeys() {
      List<string> keys = new List<string>();
      foreach (FieldInfo field in constsClass.GetFields(
          BINDING_FLAGS)) {
        keys.Add(field.Name);
      }
      foreach (PropertyInfo prop in constsClass.GetProperties(
          BINDING_FLAGS)) {
        keys.Add(prop.Name);
      }
      return keys;
    }

    /// <summary>
    /// FlattenHierarchy makes public static members declared on base classes visible to both
    /// GetValue and GetKeys.
    /// </summary>
    static readonly BindingFlags BINDING_FLAGS = 
      BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy;
  }
}
