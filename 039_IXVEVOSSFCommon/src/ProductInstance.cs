using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace IXVEVO.SSF.Common
{
  /// <summary>
  /// 	A class for storing an instance of a description of a product. 
  /// </summary>
  public class ProductInstance
  {
    /// <summary>
    /// 	Keys to be included when generating a cache key, interpreted during BuildCacheKey().
    /// </summary>
    private static readonly HashSet<String> IncludedCacheKeys = new HashSet<String> {"cc", "lc", "productname", "productnumber"};

    /// <summary>
    /// 	Stores the complete inputProductInstanceStr
    /// </summary>
    private readonly string _originalString;

    /// <summary>
    /// 	Stores the unique keys parsed from the inputProductInstanceStr
    /// </summary>
    private readonly NameValueCollection _originalQueryKeyValuePairs;

    /// <summary>
    /// 	Everything up to "?" in the inputProductInstanceStr
    /// </summary>
    private readonly string _address;

    /// <summary>
    /// 	Parses the inputProductInstanceStr and separates into the _address and _originalQueryKeyValuePairs
    /// </summary>
    /// <param name = "inputProductInstanceStr">A http format uri with any future parameters in the query section</param>
    /// <exception cref="ArgumentNullException">Thrown if inputProductInstanceStr is null</exception>
    /// <exception cref="ArgumentException">
    /// Thrown if inputProductInstanceStr is an empty string
    /// </exception>
    public ProductInstance(string inputProductInstanceStr)
    {
      // Registering here as well lets the converter be in place even when ProductInstance is used
      // without any Controller.
      Converters.Register<ProductInstance[], StringToProductInstanceConverter>();

      if (inputProductInstanceStr == null)
      {
        throw new ArgumentNullException("inputProductInstanceStr", "Must provide a value.");
      }

      if (inputProductInstanceStr == "")
      {
        throw new ArgumentException("Cannot be an empty string.", "inputProductInstanceStr");
      }

      // The whole input is lower-cased, so keys, values and the address compare
      // case-insensitively, and ToString returns the lower-cased form.
      _originalString = inputProductInstanceStr.ToLower();
      _address = inputProductInstanceStr.ToLower();
      _originalQueryKeyValuePairs = new NameValueCollection();

      try
      {
        var indexOfQuestionMark = _originalString.IndexOf('?');
        var questionMarkCount = _originalString.Count(x => x == '?');

        // Inputs with several question marks, no question mark, or nothing after it keep the whole
        // string as the address and an empty query.
        if (questionMarkCount > 1)
        {
          if (DebugLog.IsDebug)
          {
            DebugLog.LogDebugMessage(string.Format("Product Instance: '{0}' contains {1} question marks when it should only contain 1.", _originalString, questionMarkCount), DebugLog.IndentType.None);
          }
        }
        else if (indexOfQuestionMark == -1)
        {
          if (DebugLog.IsDebug)
          {
            DebugLog.LogDebugMessage(string.Format("Product Instance: '{0}' contains no query. Are you missing a question mark?", _originalString), DebugLog.IndentType.None);
          }
        }
        else if (_originalString.Length < indexOfQuestionMark + 2)
        {
          if (DebugLog.IsDebug)
          {
            DebugLog.LogDebugMessage(string.Format("Product Instance: '{0}' contains no query after the question mark", _originalString), DebugLog.IndentType.None);
          }
        }
        else
        {
          _address = _originalString.Substring(0, indexOfQuestionMark);
          var queryPortionStr = _originalString.Substring(indexOfQuestionMark + 1, _originalString.Length - indexOfQuestionMark - 1);
          _originalQueryKeyValuePairs = HttpUtility.ParseQueryString(queryPortionStr);
        }
      }
      catch (UriFormatException ex)
      {
        if (DebugLog.IsDebug)
        {
          DebugLog.LogDebugMessage(string.Format("Invalid Product Instance URI: '{0}'. \n", _originalString), DebugLog.IndentType.None);
          DebugLog.LogDebugMessage(string.Format("Threw the following exception: {0}", ex.Message), DebugLog.IndentType.None);
        }
      }
      catch (ArgumentOutOfRangeException ex)
      {
        //Squelching invalid number of question marks... as this is an issue with the input, so we are done.
        if (DebugLog.IsDebug)
        {
          DebugLog.LogDebugMessage(string.Format("Error parsing Product Instance: '{0}'", _originalString), DebugLog.IndentType.None);
          DebugLog.LogDebugMessage(string.Format("Threw the following exception: {0}", ex.Message), DebugLog.IndentType.None);
        }
      }
    }

    /// <summary>
    /// Determines if the parameter is relevant when constructing a cache key. 
    /// </summary>
    /// <seealso href="BuildCacheKey"/>
    /// <param name="parameter">Name of the query parameter.</param>
    /// <returns>True if the parameter is part of the cache key.</returns>
    private bool IsParameterUsedByCache(string parameter)
    {
      return IncludedCacheKeys.Contains(parameter);
    }

    /// <summary>
    /// 	Creates a cache key using the _address and _originalQueryKeyValuePairs
    /// </summary>
    /// <returns>string representing the proper format of a product instance that can be used internally</returns>
    public string BuildCacheKey()
    {
      var returnStr = "-" + _address + "?";
      // Keys and the comma-separated values within each key are sorted, so the order of parameters
      // does not change the key. For example, "x?lc=en&cc=us,gb" gives "-x?ccgbuslcen".
      foreach (var key in _originalQueryKeyValuePairs.AllKeys.OrderBy(x => x))
      {
        // Only cc, lc, productname and productnumber are used in the key. Any other parameter
        // shares a cache entry.
        if (IsParameterUsedByCache(key))
        {
          var values = _originalQueryKeyValuePairs[key].Split(',').OrderBy(x => x).ToArray();
          var innerStr = string.Format("{0}{1}", key, String.Join("", values));
          returnStr += innerStr;
        }
      }
      return returnStr;
    }

    /// <summary>
    /// 	The original string passed in as a product instance.   
    /// </summary>
    /// <returns>String representing the ProductInstance.</returns>
    public override string ToString()
    {
      return _originalString;
    }
  }
}
