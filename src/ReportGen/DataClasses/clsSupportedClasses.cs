/*
 * Loads a list of clsSupportedClassItem rows from a file chosen by its extension: a .csv gives one
 * item per text line and an .xml gives one item per BMPId element, with each line or element
 * handed to the item's constructor. A missing file or any other extension makes the constructor
 * throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ReportGen.DataClasses
{
    public class clsSupportedClasses
    {
        private List<clsSupportedClassItem> _data = new List<clsSupportedClassItem>();

        public clsSupportedClasses(string sourceFile)
        {
            FileInfo fileInfo = new FileInfo(sourceFile);
            if (fileInfo.Exists)
            {
                // The extension is lower-cased first, so .CSV and .Xml are accepted too.
                switch (fileInfo.Extension.ToLower())
                {
                    case ".csv":
                        this.LoadFromCSV(fileInfo);
                        break;
                    case ".xml":
                        this.LoadFromXML(fileInfo);
                        break;
                    default:
                        Exception exception = new Exception("Error: File format '" +  fileInfo.Extension + "' is not supported.");
                        throw exception;
                }
            }
            else
            {
                Exception exception = new Exception("Error: File '" + sourceFile + "' not found.");
                throw exception;
            }
        }

        public List<clsSupportedClassItem> Table
        {
            get { return _data;  }
        }

        private void LoadFromCSV(FileInfo source)
        {
            TextReader inputFile = new StreamReader(source.FullName);
            string TextLine;

            // Every line, blank ones included, becomes an item.
            while ((TextLine = inputFile.ReadLine()) != null)
            {
                clsSupportedClassItem item = new clsSupportedClassItem(TextLine);
                this.Table.Add(item);
            }
            inputFile.Close();
        }

        private void LoadFromXML(FileInfo source)
        {
            XmlDocument userGuideDocument = new XmlDocument();
            userGuideDocument.XmlResolver = null;
            userGuideDocument.Load(source.FullName);
            // GetElementsByTagName finds BMPId elements at any depth, in document order.
            XmlNodeList BMPSections = userGuideDocument.GetElementsByTagName("BMPId");
            clsSupportedClassItem item;
            foreach (XmlNode node in BMPSections)
            {
                item = new clsSupportedClassItem(node);
                this.Table.Add(item);
            }
        }
    }
}
