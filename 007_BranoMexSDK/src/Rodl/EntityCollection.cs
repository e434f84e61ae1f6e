using System;
using System.Collections;
using System.Collections.Generic;
using BranoMex.SDK.Json;
using System.Linq;
using System.Xml;

namespace BranoMex.SDK.Rodl {
  /// <summary>
  /// A collection used to manage RodlEntity objects.
  ///</summary>
  ///
  public class EntityCollection : List<RodlEntity> {
    private readonly Type fEntityType;
    private readonly string fEntityNodeName;
    private RodlEntity fOwner;

    public EntityCollection(RodlEntity owner, string nodeName, Type entityType) : base(0) {
      fEntityType = entityType;
      fEntityNodeName = nodeName;
      fOwner = owner;
    }

    /// <summary>
    /// Specifies the <link BranoMex.SDK.Rodl.RodlEntity, owner RodlEntity> of the collection.
    ///</summary>
    ///
    public RodlEntity Owner {
      get { return fOwner; }
      set { fOwner = value; }
    }

    /// <summary>
    /// Adds a RodlEntity at the end of the collection.
    ///</summary>
    ///
    /// <param name="entity">Specifies the RodlEntity to be added.</param>
    ///
    public void AddEntity(RodlEntity entity) {
      this.Add(entity);
      entity.Owner = fOwner;
    }

    /// <summary>
    /// Removes a specified RodlEntity from the collection.
    ///</summary>
    ///
    /// <param name="entity">Specifies the RodlEntity to be removed.</param>
    ///
    public void RemoveEntity(RodlEntity entity) {
      this.Remove(entity);
    }

    /// <summary>
    /// Removes a specified RodlEntity from the collection.
    ///</summary>
    ///
    /// <param name="index">Specifies the index of the RodlEntity to be removed.</param>
    ///
    public void RemoveEntity(int index) {
      this.RemoveAt(index);
    }

    /// <summary>
    /// Finds a RodlEntity with a given name in this collection.
    ///</summary>
    ///
    /// <param name="name">Specifies the name of the RodlEntity to be found.</param>
    ///
    public RodlEntity FindEntity(string name) {
      // Matching ignores case and returns the first entity with the name, so a later entity whose
      // name differs only in case cannot be found here.
      if (this != null)
        foreach (RodlEntity entity in this) {
          if (string.Equals(entity.Name, name, StringComparison.OrdinalIgnoreCase)) {
            return entity;
          }
        }

      return null;
    }

    /// <summary>
    /// Loads entity collection from given JsonObject.
    ///</summary>
    ///
    /// <param name="node">The JsonObject to process.</param>
    ///
    public void LoadFromJson(JsonObject node, string name, RodlUse usedRodl = null) {
      JsonArray childItems = null;
      int itemsIndex = node.IndexOfTextKey(name);
      if (itemsIndex != -1) {
        JsonBaseObject itemsValue = node.GetValue(itemsIndex);
        if (itemsValue.Type == JsonObjectType.Array) {
          childItems = itemsValue as JsonArray;
        }
      }
      // A missing key or a non-array value is treated as an empty list and leaves the collection
      // unchanged.
      if (childItems == null) return;

      this.Capacity += childItems.Count;
      for (int i = 0; i < childItems.Count; i++) {
        JsonObject childNode = childItems[i] as JsonObject;
        Guid FromUsedRodlID = RodlEntity.LoadGuidFromJson(childNode, "FromUsedRodlID");
        // An entry copied in from a used library is skipped when the library already holds an
        // entity of that name from the same source, so reloading does not duplicate it.
        if (FromUsedRodlID != Guid.Empty) {
          string eName = RodlEntity.LoadStringFromJson(childNode, "Name");
          if (this.Owner is RodlLibrary) {
            RodlEntity existingRodlEntity = (this.Owner as RodlLibrary).FindEntity(eName);
            if (existingRodlEntity != null && existingRodlEntity.FromUsedRodlId == FromUsedRodlID) continue;
          }
        }
        if (fEntityType.Equals(typeof(RodlUse))) {
          Guid l_UsedRodlId = RodlEntity.LoadGuidFromJson(childNode, "UsedRodlID");
          if (l_UsedRodlId != Guid.Empty && this.Owner is RodlLibrary) {
            // A use entry whose library ID is already present in Uses is skipped, so each used
            // library is registered only once.
            List<RodlEntity> tmpList = (this.Owner as RodlLibrary).Uses.Where(usedRodlEntity => (usedRodlEntity as RodlUse).UsedRodlId == l_UsedRodlId).ToList();
            if (tmpList.Count > 0) continue;
          }
        }
        RodlEntity entity = (RodlEntity)Activator.CreateInstance(fEntityType);
        // FromUsedRodl is set before loading so the entity can see its origin while it loads, then
        // set again afterwards in case loading cleared it.
        entity.FromUsedRodl = usedRodl;
        entity.Owner = this.Owner;
        entity.LoadFromJson(childNode);
        if (usedRodl != null) {
          entity.FromUsedRodl = usedRodl;
        }
        this.AddEntity(entity);
      }
    }

    /// <summary>
    /// Saves entity collection to given JsonObject.
    ///</summary>
    ///
    /// <param name="node">The target JsonObject.</param>
    ///
    public void SaveToJson(JsonObject node, string name, bool flattenUsedRODLs) {
      JsonArray childNode = new JsonArray();
      if (this != null) {
        foreach (RodlEntity entity in this) {
          // Unless flattening, entities that came from used libraries are left out, so a saved
          // library refers to them rather than copying them.
          if (flattenUsedRODLs || !entity.IsFromUsedRodl) {
            JsonObject iNode = new JsonObject();
            entity.SaveToJson(iNode, flattenUsedRODLs);
            childNode.Add(iNode);
          }
        }
      }

      // As with attributes, an empty collection writes no key.
      if (childNode.Count > 0) {
        node.Add(new JsonString(name), childNode);
      }
    }

    /// <summary>
    /// Loads entity collection from given XmlNode.
    ///</summary>
    ///
    /// <param name="node">The XmlNode to process.</param>
    ///
    public void LoadFromXmlNode(XmlNode node, RodlUse usedRodl) {
      if (node == null) return;
      this.Capacity += node.ChildNodes.Count;
      System.Xml.XmlNodeList childNodes = node.ChildNodes;
      if (childNodes != null) {
        System.Collections.IEnumerator enumerator = childNodes.GetEnumerator();
        if (enumerator != null)
          try {
            while (enumerator.MoveNext()) {
              System.Xml.XmlNode childNode = (System.Xml.XmlNode)enumerator.Current;
              // Only child elements with this collection's node name are loaded; all other
              // children are ignored.
              if (childNode.LocalName == fEntityNodeName) {
                if (fEntityType.Equals(typeof(RodlUse))) {
                  // The XML key is UsedRodlUID, while JSON uses UsedRodlID; each format must keep
                  // its own spelling.
                  Guid l_UsedRodlId = RodlEntity.LoadGuidFromXmlNode(childNode, "UsedRodlUID", Guid.Empty);
                  if (l_UsedRodlId != Guid.Empty && this.Owner is RodlLibrary) {
                    List<RodlEntity> tmpList = (this.Owner as RodlLibrary).Uses.Where(usedRodlEntity => (usedRodlEntity as RodlUse).UsedRodlId == l_UsedRodlId).ToList();
                    if (tmpList.Count > 0) continue;
                  }
                }
                RodlEntity entity = (RodlEntity)Activator.CreateInstance(fEntityType);
                entity.FromUsedRodl = usedRodl;
                entity.Owner = this.Owner;
                entity.LoadFromXmlNode(childNode);
                if (usedRodl != null) {
                  entity.FromUsedRodl = usedRodl;
                }
                bool doAdd = true;
                if (this != null) {
                  foreach (RodlEntity existing in this) {
                    // Unlike the JSON path, any entity whose name matches one already present,
                    // with case mattering, is dropped, so the first one loaded wins.
                    if (existing.Name == entity.Name) {
                      doAdd = false;
                      break;
                    }
                  }
                }
                if (doAdd) {
                  this.AddEntity(entity);
                }
              }
            }
          }
          finally {
            if (enumerator is IDisposable)
              (enumerator as IDisposable).Dispose();
          }
      }

    }

    /// <summary>
    /// Saves entity collection to given XmlNode.
    ///</summary>
    ///
    /// <param name="node">The target XmlNode.</param>
    ///
    public void SaveToXmlNode(XmlNode node, bool flattenUsedRODLs) {
      if (this != null) {
        foreach (RodlEntity entity in this) {
          if (flattenUsedRODLs || !entity.IsFromUsedRodl) {
            XmlElement newNode = node.OwnerDocument.CreateElement(fEntityNodeName);
            node.AppendChild(newNode);
            entity.SaveToXmlNode(newNode, flattenUsedRODLs);
          }
        }
      }
      // If no child was written, the container node is removed from its parent, which must exist.
      // This mirrors the JSON save, which writes nothing for an empty collection.
      if (!node.HasChildNodes) {
        node.ParentNode.RemoveChild(node);
      }
    }
  }
}
