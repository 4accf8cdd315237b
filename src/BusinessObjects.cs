/*
 * Business objects that the codebooks edit, each stored as a row in its type's table in DBEngine.
 * Values are read and written by property name through reflection, which is how grid columns and
 * mass replace reach them. Save adds the object to its table when absent and writes the table; for
 * ISObjectBase it first marks the object as changed and not sent. Level and Property have the same
 * shape and report pending changes from their save rules.
 */
namespace Quaretix.InShop.BusinessLayer
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Xml.Serialization;
    using Quaretix.InShop.DatabaseLayer;

    public interface IInShopItem
    {
        object GetValue(string propertyName);
    }

    public class BaseBusinessObject : IInShopItem
    {
        /// <summary>
        /// Not serialized, so DBEngine sets it again on every object it loads.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public DBEngine Engine { get; set; }

        public object GetValue(string propertyName)
        {
            // The name must be that of a public property; value types come back boxed.
            return GetType().GetProperty(propertyName).GetValue(this, null);
        }

        public void SetValue(string propertyName, object value)
        {
            PropertyInfo property = GetType().GetProperty(propertyName);
            // The value is converted to the property's type, so a string "1" can fill an int
            // property; null is assigned as it is.
            property.SetValue(this, value == null ? null : Convert.ChangeType(value, property.PropertyType), null);
        }

        public virtual void Save()
        {
            IList table = Engine.GetTable(GetType(), false);
            // Equals is not overridden here, so Contains matches by reference and an object
            // already in the table is not added twice.
            if (!table.Contains(this)) table.Add(this);
            Engine.SaveTable(GetType());
        }
    }

    public class ISObject
    {
        /// <summary>
        /// Defaults to DBEngine's null date.
        /// </summary>
        public DateTime ServerUpdating { get; set; } = DBEngine.DATETIME_NULL_VALUE;
    }

    public class ISObjectBase : BaseBusinessObject
    {
        /// <summary>
        /// Each new object gets a fresh GUID string; a deserialized object gets its stored UID
        /// instead, since the serializer sets the property after construction.
        /// </summary>
        public string UID { get; set; } = Guid.NewGuid().ToString();

        public bool ChangedAndNotSend { get; set; }

        public ISObject ISObject { get; set; } = new ISObject();

        public virtual bool HasAnyPartialChangesAndNotSend()
        {
            return false;
        }

        public override void Save()
        {
            // Set before the base save, so the flag is written to the file too.
            ChangedAndNotSend = true;
            base.Save();
        }
    }

    public class ProductSaveRule
    {
        public bool Active { get; set; }

        public bool ChangedAndNotSend { get; set; }
    }

    public class ProductSaveRuleCollection : List<ProductSaveRule>
    {
        public bool IsAnyActive()
        {
            return Exists(rule => rule.Active);
        }
    }

    public class Level : ISObjectBase
    {
        public string Name { get; set; }

        public bool Active { get; set; }

        public ProductSaveRuleCollection ProductSaveRules { get; set; } = new ProductSaveRuleCollection();

        public override bool HasAnyPartialChangesAndNotSend()
        {
            return ProductSaveRules.Exists(rule => rule.ChangedAndNotSend);
        }
    }

    public class Property : ISObjectBase
    {
        public string Name { get; set; }

        public bool Active { get; set; }

        public ProductSaveRuleCollection ProductSaveRules { get; set; } = new ProductSaveRuleCollection();

        public override bool HasAnyPartialChangesAndNotSend()
        {
            return ProductSaveRules.Exists(rule => rule.ChangedAndNotSend);
        }
    }

    public class BusinessObjectCollection : List<BaseBusinessObject>
    {
        public bool IsError { get; set; }
    }

    public class BusinessCore
    {
        public BusinessCore(DBEngine dbEngine)
        {
            DBEngine = dbEngine;
        }

        public DBEngine DBEngine { get; private set; }

        public object UserSession { get; set; }
    }
}
