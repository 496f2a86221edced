/*
 * Decides whether a named configuration item applies by evaluating its dependency rules, read from
 * an XML resource embedded in the assembly, against the current country and product line codes.
 * The first instance loads the document into static state once per process, and later instances
 * only copy the saved ValidCountry list. IsItemValid finds the Item by name, IsDependMatch walks
 * its children recursively with And or Or logic, and IsCheckMatch tests each single Check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Xml;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using Microsoft.Win32;
using JalleTro.Utils;
using System.Reflection;

namespace JalleTro.Models;


internal class ConfigParser
{
    static XmlDocument xmlDoc;
    internal static string _countryCode = SystemInfo.CountryCode;
    internal static string _productLineCode;

    internal static string CountryCode
    {
        get => _countryCode;
        set
        {
            if (_countryCode != value)
            {
                _countryCode = value;
            }
        }
    }

    internal static string ProductLineCode
    {
        get => _productLineCode;
        set
        {
            if (_productLineCode != value)
            {
                _productLineCode = value;
            }
        }
    }

    internal string AllValidCountry { get; set; } = "";

    /// <summary>
    /// Shared by all instances and set after the first LoadConfig attempt whether or not it
    /// succeeded, so a failed load is not retried.
    /// </summary>
    static bool xmlLoaded = false;
    static string validCountry = "";
    public ConfigParser()
    {
        if (!xmlLoaded)
        {
            LoadConfig();
            xmlLoaded = true;
        }
        else
        {
            AllValidCountry = validCountry;
        }
    }

    /// <summary>
    /// Returns false for an unknown name or a malformed rule, such as a Check missing an attribute,
    /// because the resulting exception is caught below.
    /// </summary>
    internal bool IsItemValid(string name, string pl = "")
    {
        try
        {
            XmlNode node = xmlDoc.DocumentElement.SelectSingleNode("Item[Name='" + name + "']");
            XmlNode childNode = node.SelectSingleNode("DependsAnd");
            bool isValid = false;

            // A non-empty pl replaces the static product line for this call and every later one;
            // an empty pl reuses whichever value was last set.
            if (!string.IsNullOrEmpty(pl))
                ProductLineCode = pl;

            // Both branches pass the Item node itself, so the flag only chooses how the Item's
            // direct children are combined, while nested groups are handled by recursion.
            if (childNode != null) // "And" the conditions
            {
                isValid = IsDependMatch(node, true);
            }
            else // "Or" the conditions
            {
                childNode = node.SelectSingleNode("DependsOr");
                isValid = IsDependMatch(node, false);
            }


            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("IsItemValid: " + name + " " + isValid);

            return isValid;
        }
        catch (Exception ex)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage(ex.ToString());

            return false;
        }
    }

    public bool LoadConfig()
    {
        try
        {
            xmlDoc = new XmlDocument();
            Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();

            xmlDoc.Load(_assembly.GetManifestResourceStream("JalleTro.Resources.ProductConfig.xml"));

            XmlNodeList nodelist = xmlDoc.DocumentElement.SelectNodes("Item");

            if (nodelist == null)
                return true;  // defaults the dynamic text to always display instead of never displaying it.

            foreach (XmlNode node in nodelist)
            {
                if (node.SelectSingleNode("Name").InnerText == "ValidCountry")
                {
                    AllValidCountry = validCountry = node.SelectSingleNode("List").InnerText;
                }
            }
        }
        catch (Exception ex)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage(ex.ToString());
        }

        // Returns true even when loading threw; if the load itself failed, xmlDoc has no document
        // element and every later IsItemValid call yields false.
        return true;
    }

    private bool IsDependMatch(XmlNode node, bool isAnd)
    {
        if (node == null)
            return true;

        // Seeding with isAnd makes an empty group true for And and false for Or, and children such
        // as Name leave the result unchanged. Example: And over checks true, false returns false
        // at the second; Or over false, true returns true at the second.
        bool ret = isAnd;

        foreach (XmlNode childNode in node.ChildNodes)
        {
            if (childNode.Name == "Check")
            {
                ret = IsCheckMatch(childNode);
            }
            else if (childNode.Name == "DependsAnd")
            {
                ret = IsDependMatch(childNode, true);
            }
            else if (childNode.Name == "DependsOr")
            {
                ret = IsDependMatch(childNode, false);
            }

            if (isAnd && !ret)
                return false;       // any false return in an isAnd condition means entire result is false

            if (!isAnd & ret)
                return true;       // any true return in an isOr condition means entire result is true

        }

        return ret;
    }

    private bool IsCheckMatch(XmlNode node)
    {
        if (node == null)
            return true;

        string checkItem = String.Empty;

        string checkType = node.Attributes.GetNamedItem("Type").Value.ToString();
        string checkSource = node.Attributes.GetNamedItem("Source").Value.ToString();
        string checkValue = node.Attributes.GetNamedItem("Value").Value.ToString();
        string checkOperator = node.Attributes.GetNamedItem("Operator").Value.ToString();

        switch (checkSource)
        {
            case "CountryCode":
                checkItem = CountryCode;
                break;
            case "ProductLineCode":
                checkItem = ProductLineCode;
                break;
        }

        // Only Type List with Operator In can match, and an unknown Source leaves checkItem empty.
        // The comparison is case-sensitive, so "US,GB" matches "GB" but not "gb".
        if (checkType == "List")
        {
            switch (checkOperator)
            {
                case ("In"):
                    // The value is a comma separated list, e.g. "US,GB", and the item must equal one entry.
                    return (checkValue.Split(',').Select(s => s.Trim()).Contains(checkItem));
            }
        }

        return false;
    }
}
