/*
 * Maps language codes to text, filled from XML nodes that each carry a lang attribute. It returns
 * the text for a requested language and falls back, with an error log, to another stored entry
 * when that language is missing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using StructureMap;

namespace PriroRio.Common {
    public class XmlLocalizedString {
        private Dictionary<String, String> _strings;
        
        public XmlLocalizedString( XmlNodeList nodes ) {
            _strings = new Dictionary<string, string>();
            foreach( XmlNode node in nodes ) {
                if( node.Attributes["lang"] == null ) 
                    throw new ArgumentException("Localized string does not contan locale");
                // A node without lang throws above, and a second node with the same lang value
                // makes Dictionary.Add throw, so one bad node fails the whole constructor.
                _strings.Add( node.Attributes["lang"].InnerText, node.InnerText );
            }
        }

        public string GetString( string language ) {
            if( _strings.ContainsKey( language )) {
                return _strings[language];
            } else if( _strings.Count > 0 ) {
                IReport log = StructureMap.ObjectFactory.GetInstance<IReport>();
                if( log.IsErrorReportingEnabled )
                    log.LogError( "XmlLocalizedString:GetString", "Attempting to get unset language" );
                // The fallback is whichever entry the dictionary enumerator yields first. An empty
                // node list gives an empty map and reaches the throw below.
                Dictionary<String, String>.Enumerator enumerator = _strings.GetEnumerator();
                enumerator.MoveNext();
                return enumerator.Current.Value;
            } else
                throw new ArgumentException("No localized strings");
        }

        /// <summary>
        /// Returns the string in the current culture, or the first defined string if that is not set.
        /// If there are no strings, throws an ArgumentException.
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return GetString( UpdateConstants.LocaleCode );
        }
    }
}
