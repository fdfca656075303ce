/*
 * Holds one class description and fills it from either of two sources: a comma-separated text line
 * or the attributes of an XML element. Both constructors set each property through its setter. The
 * text form maps its two state columns through the case-insensitive converters below. The XML form
 * leaves both states Unknown and Header empty. A short line or a missing attribute makes the
 * constructor throw.
 */
using System;
using System.Xml;

namespace ReportGen.DataClasses
{
   #region Supported Class Item
   public class clsSupportedClassItem
   {
      #region Enumerations
      public enum ActiveState { Unknown, Active, Deprecated };
      public enum PrimaryState { Unknown, Primary, Secondary };
      #endregion //Enumerations

      #region Member Variables
      private string _name;
      private string _classid;
      private string _family;
      private string _subfamily;
      private ActiveState _active;
      private string _header;
      private string _unknown;
      private PrimaryState _primary;
      private bool _issupported;
      #endregion //Member Variables

      #region Constructors
      /// <summary>
      /// Reads nine fields by position after a plain Split on commas, so a field that holds a comma
      /// shifts every later column, and a line with fewer than nine fields throws
      /// IndexOutOfRangeException. Field 6 is kept only in _unknown. Field 8 must parse as a 16-bit
      /// integer and any nonzero value becomes true: "1" gives supported, "0" does not, and "yes"
      /// throws a FormatException.
      /// </summary>
      public clsSupportedClassItem(string line)
      {
         string[] terms = line.Split(',');
         Name = terms[0];
         ClassId = terms[1];
         Family = terms[2];
         SubFamily = terms[3];
         Active = ToActiveState(terms[4]);
         Header = terms[5];
         _unknown = terms[6];
         Primary = ToPrimaryState(terms[7]);
         IsSupported = Convert.ToBoolean(Convert.ToInt16(terms[8]));
      }

      /// <summary>
      /// The class id comes from the "value" attribute. Support comes from "path", compared to
      /// "yes" without regard to case; any other text gives false.
      /// </summary>
      public clsSupportedClassItem(XmlNode node)
      {
         Name = node.Attributes.GetNamedItem("name").Value;
         ClassId = node.Attributes.GetNamedItem("value").Value;
         Family = node.Attributes.GetNamedItem("family").Value;
         SubFamily = node.Attributes.GetNamedItem("subfamily").Value;
         Active = ActiveState.Unknown;
         Header = "";
         _unknown = "";
         Primary = PrimaryState.Unknown;
         IsSupported = node.Attributes.GetNamedItem("path").Value.ToLower() == "yes" ? true : false;
      }
      #endregion //Constructors

      #region Public Properties
      public string Name
      {
         get { return _name; }
         set { _name = value; }
      }

      public string ClassId
      {
         get { return _classid; }
         set { _classid = value; }
      }

      public string Family
      {
         get { return _family; }
         set { _family = value; }
      }

      public string SubFamily
      {
         get { return _subfamily; }
         set { _subfamily = value; }
      }

      public ActiveState Active
      {
         get { return _active; }
         set { _active = value; }
      }

      public string Header
      {
         get { return _header; }
         set { _header = value; }
      }

      public PrimaryState Primary
      {
         get { return _primary; }
         set { _primary = value; }
      }

      public bool IsSupported
      {
         get { return _issupported; }
         set { _issupported = value; }
      }
      #endregion //Public Properties

      #region Public Methods
      /// <summary>
      /// Matches without regard to case, so "DEPRECATED" gives Deprecated. Any other text,
      /// including an empty string, gives Unknown. ToPrimaryState below works the same way for
      /// "primary" and "secondary".
      /// </summary>
      public ActiveState ToActiveState(string value)
      {
         ActiveState returnValue = ActiveState.Unknown;
         switch (value.ToLower())
         {
            case "active":
               returnValue = ActiveState.Active;
               break;
            case "deprecated":
               returnValue = ActiveState.Deprecated;
               break;
            default:
               returnValue = ActiveState.Unknown;
               break;
         }

         return returnValue;
      }

      public PrimaryState ToPrimaryState(string value)
      {
         PrimaryState returnValue = PrimaryState.Unknown;
         switch (value.ToLower())
         {
            case "primary":
               returnValue = PrimaryState.Primary;
               break;
            case "secondary":
               returnValue = PrimaryState.Secondary;
               break;
            default:
               returnValue = PrimaryState.Unknown;
               break;
         }

         return returnValue;
      }
      #endregion //Public Methods
   }
   #endregion //Supported Class Item
}
