/*
 * Reads an XML file and turns each top-level element into a ComponentInfo object. The element name
 * selects the type, the DI container builds the instance, and each child element sets the public
 * field whose name matches it, ignoring case. The three Process methods convert the element text
 * according to the field's declared type. Each finished object passes InjectionChecker before it
 * is added to the returned list, in document order. Any failure while parsing a field aborts the
 * whole file with an exception naming the element, field, text and file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Transient)]
public class XMLReflectionReader {
    [NotNull] private readonly DiContainer diContainer;

    /// <summary>
    /// Type.GetType with throwOnError false yields null instead of throwing. Without an
    /// assembly-qualified name it searches only the calling assembly and mscorlib, so element names
    /// must be full type names found there.
    /// </summary>
    [NotNull] LookupGenerator<string, Type> TypeLookup =
        new LookupGenerator<string, Type>(s => Type.GetType(s, false));

    public XMLReflectionReader([NotNull] DiContainer diContainer) {
        this.diContainer = diContainer;
    }

    [NotNull]
    private XmlDocument ReadXML([NotNull] string file) {
        try {
            XmlDocument xmldocDocument = new XmlDocument();
            // Stops the parser from fetching DTDs or external entities that the file references.
            xmldocDocument.XmlResolver = null;
            xmldocDocument.LoadXml(ReadFile(file));
            return xmldocDocument;
        } catch (Exception e) {
            // Wraps every failure, including a missing file, and keeps the original as the inner
            // exception.
            throw new Exception("Major syntax error in file " + file, e);
        }
    }

    [NotNull]
    private string ReadFile([NotNull] string file) {
        var sr = File.OpenText(file);
        string ss = sr.ReadToEnd();
        sr.Close();
        return ss;
    }

    [NotNull]
    public List<ComponentInfo> XMLToComponentList([NotNull] string file) {
        if (file == null) throw new ArgumentNullException(nameof(file));
        var xmldocDocument = this.ReadXML(file);
        var ab = new List<ComponentInfo>();
        var root = xmldocDocument.DocumentElement;
        if (root == null)
            throw new ArgumentNullException("xmldocDocumentElement");
        var buildingNodes = root.ChildNodes;
        foreach (XmlNode xmlNode in buildingNodes) {
            if (xmlNode.Name == "#comment")
                continue;
            var type = TypeLookup.Get(xmlNode.Name);

            var infocomp = diContainer.Instantiate(type) as ComponentInfo;
            if (infocomp == null)
                throw new Exception("infocomp " + xmlNode.Name);
            foreach (XmlNode node2 in xmlNode.ChildNodes) {
                // Skips text, comment and other nodes whose names begin with '#', so only child
                // elements are treated as fields.
                if (node2.Name.StartsWith("#"))
                    continue;
                try {
                    // Matching ignores case, so <maxHp> and <MaxHP> both bind to a field named
                    // MaxHp. SingleOrDefault throws if two fields differ only in case, and the
                    // catch below reports that.
                    var field = type.GetFields().SingleOrDefault(f => f.Name.ToLower() == node2.Name.ToLower());
                    if (field == null) {
                        Debug.LogWarning("Field not found: " + xmlNode.Name + ":" + node2.Name + " (" + file + ")");
                        continue;
                    }

                    infocomp.DefinedFields.SafeAdd(field);

                    // All three processors run. Each assigns only when the field type matches one
                    // of its cases, so a field type that none of them handles is left untouched.
                    ProcessBasicTypes(field, infocomp, node2.InnerText);
                    ProcessGeometryTypes(field, infocomp, node2.InnerText);
                    ProcessGameTypes(field, infocomp, node2.InnerText);

                    // GetValue boxes value types, so an unhandled int or Vector3 field is never
                    // null and gets no warning. Only reference or nullable fields left unset are
                    // reported.
                    if (field.GetValue(infocomp) == null)
                        Debug.LogWarning(
                            $"Cannot parse type {field.FieldType}:{xmlNode.Name}:{node2.Name} ({file})");
                } catch (Exception ex) {
                    throw new Exception("Error parsing: " + xmlNode.Name + ":" + node2.Name + ":" + node2.InnerText +
                                        " for " + file, ex);
                }
            }

            // Runs after every field is assigned, so the check sees the fully populated object;
            // the label names the file and the element.
            InjectionChecker.CheckInjection(infocomp, file + ": " + xmlNode.Name);

            ab.Add(infocomp);
        }

        return ab;
    }

    void ProcessGameTypes<T>([NotNull] FieldInfo field, [NotNull] T infocomp, [NotNull] string innerText)
        where T : ComponentInfo {
        if (field.FieldType == typeof(Faction))
            field.SetValue(infocomp, innerText.ToFaction());
    }

    void ProcessGeometryTypes<T>([NotNull] FieldInfo field, [NotNull] T infocomp, [NotNull] string innerText)
        where T : ComponentInfo {
        if (field.FieldType == typeof(Vector2))
            field.SetValue(infocomp, innerText.ToVector2());

        if (field.FieldType == typeof(Vector3))
            field.SetValue(infocomp, innerText.ToVector3());

        // The Vector3 result is boxed, and SetValue stores it into the nullable field.
        if (field.FieldType == typeof(Vector3?))
            field.SetValue(infocomp, innerText.ToVector3());

        if (field.FieldType == typeof(Vector3[]))
            field.SetValue(infocomp, innerText.ToVector3Array());

        if (field.FieldType == typeof(PositionAndRotation))
            field.SetValue(infocomp, innerText.ToPositionAndRotation());

        if (field.FieldType == typeof(PositionAndRotation[]))
            field.SetValue(infocomp, innerText.ToPositionAndRotationArray());
    }

    void ProcessBasicTypes<T>([NotNull] FieldInfo field, [NotNull] T infocomp, [NotNull] string innerText)
        where T : ComponentInfo {
        if (field.FieldType == typeof(int))
            field.SetValue(infocomp, innerText.ToInt());
        // "1,2,3" becomes {1,2,3}. int.Parse throws on any non-numeric entry, which surfaces as a
        // parsing error for the whole file.
        if (field.FieldType == typeof(int[]))
            field.SetValue(infocomp, innerText
                                     .CommaSplit()
                                     .Select(int.Parse)
                                     .ToArray());
        // The text is parsed as a number: "1" or "5" gives true, while "0" or a negative value
        // gives false.
        if (field.FieldType == typeof(bool))
            field.SetValue(infocomp, innerText.ToInt() > 0);
        if (field.FieldType == typeof(string))
            field.SetValue(infocomp, innerText);
        if (field.FieldType == typeof(string[]))
            field.SetValue(infocomp, Util.ParseRecipieString(innerText).ToArray());
        if (field.FieldType == typeof(float))
            field.SetValue(infocomp, innerText.ToFloat());
        // Null entries from the split are dropped before conversion.
        if (field.FieldType == typeof(float[]))
            field.SetValue(infocomp, innerText
                                     .CommaSplit()
                                     .Where(e => e != null)
                                     .Select(s => s.ToFloat())
                                     .ToArray());
        if (field.FieldType == typeof(NumRange))
            field.SetValue(infocomp, innerText.ToNumRange());

        // TryParseHtmlString accepts forms such as "#FF8800" or "red". Anything else throws, and
        // that aborts the file.
        if (field.FieldType == typeof(Color))
            if (ColorUtility.TryParseHtmlString(innerText, out var color))
                field.SetValue(infocomp, color);
            else
                throw new ArgumentException("Color string " + innerText + " could not be parsed");
    }
}
