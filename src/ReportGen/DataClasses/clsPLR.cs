/*
 * Loads a product test list from XML and flattens it into one clsPLRItem row per test case, each
 * carrying the class, option, feature, subfeature and method that enclose it. The constructor
 * walks the nesting from class through option, feature, subfeature and method down to test case,
 * copying each level's attributes into the rows. Every attribute read must be present, or loading
 * stops with an error naming the node. Test module names are normalised so that spellings
 * differing only in case share the first spelling seen.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections;

namespace ReportGen.DataClasses
{
    /*
<PLR name="BREW3_0_SP_PQA_ALL.xml" version="1.2">
	<classes>
		<!--
			Base64 Encode
		-->
		<class id="0x0100000B" name="Base64 Encode" family="IBase64" subfamily="Base64 Encode">
			<options>
				<option name="Base64 Encode">
					<features>
                        <!--
                        Type - Boundary
                        -->
						<feature value="0x010000E5" testModule="base64" >
							<subfeatures>
								<subfeature name="Encode">
                                    <methods>
										<method name="IBase64_Encode()">
											<testcases>
												<testcase name="NullPtr"/>
												<testcase name="NonNullPtr"/>
											</testcases>
										</method>
                                    </methods>
								</subfeature>
							</subfeatures>
						</feature>	
                    </features>
                </option>
            </options>
        </class>
        */

    public class clsPLRItem
    {
        private string _classid;
        private string _class;
        private string _family;
        private string _subfamily;
        private string _option;
        private string _feature;
        private string _testmodule;
        private string _subfeature;
        private string _method;
        private string _testcase;

        /// <summary>
        /// Every field starts as an empty string, so a row holds null only if a setter assigns one.
        /// </summary>
        public clsPLRItem()
        {
            _classid = "";
            _class = "";
            _family = "";
            _subfamily = "";
            _option = "";
            _feature = "";
            _testmodule = "";
            _subfeature = "";
            _method = "";
            _testcase = "";
        }

        public string ClassId
        {
            get { return _classid; }
            set { _classid = value; }
        }
        public string Class
        {
            get { return _class; }
            set { _class = value; }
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
        public string Option
        {
            get { return _option; }
            set { _option = value; }
        }
        public string Feature
        {
            get { return _feature; }
            set { _feature = value; }
        }
        public string TestModule
        {
            get { return _testmodule; }
            set { _testmodule = value; }
        }
        public string SubFeature
        {
            get { return _subfeature; }
            set { _subfeature = value; }
        }
        public string Method
        {
            get { return _method; }
            set { _method = value; }
        }
        public string TestCase
        {
            get { return _testcase; }
            set { _testcase = value; }
        }
    }

    public class clsPLR
    {
        private string _name;
        private List<clsPLRItem> _data;
        /// <summary>
        /// Maps a lower-cased test module name to the first spelling met in the file.
        /// </summary>
        private Hashtable _testmodules;

        public clsPLR(string sourceFile)
        {
            _data = new List<clsPLRItem>();
            _testmodules = new Hashtable();

            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(sourceFile);
            // The name is read from the second top-level node, so the file is expected to begin
            // with one node, such as an XML declaration, before the PLR element.
            XmlNode plrNode = doc.FirstChild.NextSibling;
            _name = GetAttribute(plrNode, "name");
            // Only class elements directly under /PLR/classes are read, and rows follow document
            // order.
            XmlNodeList classnodes = doc.SelectNodes("/PLR/classes/class");
            foreach (XmlNode classNode in classnodes)
            {
                string clsid = GetAttribute(classNode, "id");
                string clsName = GetAttribute(classNode, "name");
                string clsFamily = GetAttribute(classNode, "family");
                string clsSubFamily = GetAttribute(classNode, "subfamily");
                XmlDocument optionsnodestext = new XmlDocument();
                // Each level's inner XML is parsed again as its own document so that the next path
                // can start at its root. LoadXml accepts one root element, so each element must
                // hold exactly one wrapper element (options, features, subfeatures, methods or
                // testcases); comments and whitespace around it are allowed.
                optionsnodestext.LoadXml(classNode.InnerXml);
                XmlNodeList optionsnodes = optionsnodestext.SelectNodes("/options/option");

                foreach (XmlNode optionsNode in optionsnodes)
                {
                    string optionName = GetAttribute(optionsNode, "name");
                    XmlDocument featuresnodestext = new XmlDocument();
                    featuresnodestext.LoadXml(optionsNode.InnerXml);
                    XmlNodeList featuresnodes = featuresnodestext.SelectNodes("/features/feature");

                    foreach (XmlNode featureNode in featuresnodes)
                    {
                        string featureId = GetAttribute(featureNode, "value");
                        string testModule = GetAttribute(featureNode, "testModule");
                        string testModule2 = "";

                        // The first spelling of a module wins: if one feature says Base64 and a
                        // later one base64, both rows get Base64. For an unseen name the lookup
                        // yields null, and calling ToString on it throws, which leads into the
                        // catch that records the name.
                        try
                        {
                            // Case insensitive check
                            testModule2 = _testmodules[testModule.ToLower()].ToString();
                        }
                        catch
                        {
                            testModule2 = testModule;
                            _testmodules.Add(testModule.ToLower(), testModule);
                        }
                        XmlDocument subfeaturenodestext = new XmlDocument();
                        subfeaturenodestext.LoadXml(featureNode.InnerXml);
                        XmlNodeList subfeaturenodes = subfeaturenodestext.SelectNodes("/subfeatures/subfeature");

                        foreach (XmlNode subFeatureNode in subfeaturenodes)
                        {
                            string subFeatureName = GetAttribute(subFeatureNode, "name");
                            XmlDocument methodsnodestext = new XmlDocument();
                            methodsnodestext.LoadXml(subFeatureNode.InnerXml);
                            XmlNodeList methodsnodes = methodsnodestext.SelectNodes("/methods/method");

                            foreach (XmlNode methodNode in methodsnodes)
                            {
                                string methodName = GetAttribute(methodNode, "name");
                                XmlDocument testcasenodestext = new XmlDocument();
                                testcasenodestext.LoadXml(methodNode.InnerXml);
                                XmlNodeList testcasenodes = testcasenodestext.SelectNodes("/testcases/testcase");

                                // Only this innermost loop adds rows, so a class, option, feature,
                                // subfeature or method with no test cases below it yields no row
                                // at all.
                                foreach (XmlNode testCaseNode in testcasenodes)
                                {
                                    string testCaseName = GetAttribute(testCaseNode, "name");

                                    clsPLRItem item = new clsPLRItem();
                                    item.ClassId = clsid;
                                    item.Class = clsName;
                                    item.Family = clsFamily;
                                    item.SubFamily = clsSubFamily;
                                    item.Option = optionName;
                                    item.Feature = featureId;
                                    item.TestModule = testModule2;
                                    item.SubFeature = subFeatureName;
                                    item.Method = methodName;
                                    item.TestCase = testCaseName;

                                    Table.Add(item);
                                }
                            }
                        }

                    }
                }
            }
        }

        // Properties

        public string Name
        {
            get { return _name; }
        }
        public List<clsPLRItem> Table
        {
            get { return _data; }
        }

        /// <summary>
        /// Missing attributes are never defaulted: an absent attribute throws an error naming the
        /// element and the attribute, with the original exception kept as the inner exception.
        /// </summary>
        private string GetAttribute(XmlNode node, string name)
        {
            string retStr = "";
            try
            {
                retStr = node.Attributes.GetNamedItem(name).Value;
            }
            catch (Exception ex)
            {
                Exception myEx = new Exception("Error: PLR XML node '" + node.Name + "' is missing '" + name + "' attribute.", ex);
                throw myEx;
            }
            return retStr;
        }
    }
}
