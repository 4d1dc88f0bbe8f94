/*
 * Maps a selections element: an id and a list of selection entries that config entries refer to
 * through their node reference. Equals treats two sets as equal when their ids match and their
 * lists hold equal entries regardless of order. Clone makes a deep copy with freshly cloned
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{

	/// <summary> Selections element. 
	/// 
	/// </summary>	
	public class SelectionsElement
	{
		private String id;
		private List<SelectionElement> selections;

		public SelectionsElement() {
		}

		[XmlAttribute("id")]
		public String Id {
			get {
				return id;
			}
			set {
				id = value;
			}
		}
		
		[XmlElement("selection")]
		public List<SelectionElement> Selections {
			get {
				return selections;
			}
			set {
				selections = value;
			}
		}

		#region Object overrides

		
		/* implentation of GetHashCode is required if you override Equals 
* http://msdn.microsoft.com/en-us/library/system.object.gethashcode(v=vs.110).aspx
*/
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
			
        public override Boolean Equals(Object obj) {
            if (obj == null)
                return false;

            // Try to cast the object to compare to be a SelectionsElement
            SelectionsElement selectionsElement = obj as SelectionsElement;
            if (selectionsElement != null) {
                // With an id, the sets are equal when the ids match and either both lists are null
                // or both are non-null and pass UnorderedEqual. A null list never equals a
                // non-null one.
                if (this.id != null) {
                    if (this.id.Equals(selectionsElement.id)) {
                        if (this.selections != null) {
                            if (selectionsElement.selections != null && UnorderedEqual(selections, selectionsElement.selections)) {
                                return true;
                            }
                        }
                        else {
                            if (selectionsElement.selections == null) {
                                return true;
                            }
                        }
                    }
                }
                else {
                    if (selectionsElement.id == null) {
                        // The same list reference, including both null, is equal without comparing
                        // items.
                        if (this.selections == selectionsElement.selections) {
                            return true;
                        }
                        else {
                            // With no id and different list references, a null
                            // selections list equals no other list.
                            if (this.selections != null && selectionsElement.selections != null && UnorderedEqual(selections, selectionsElement.selections)) {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Lists of different length are unequal at once. Otherwise each item of a is searched for
        /// in b with Equals, which for SelectionElement reaches its field comparison. The nested
        /// search makes at most a.Count times b.Count comparisons.
        /// </summary>
        public Boolean UnorderedEqual<T>(List<T> a, List<T> b){
            // http://stackoverflow.com/questions/3669970/compare-two-listt-objects-for-equality-ignoring-order
            if (a.Count != b.Count) {
                return false;
            }
            Boolean found = false;
            foreach (T one in a) {
                found = false;
                foreach (T two in b) {
                    // A null item in a throws NullReferenceException here.
                    if (one.Equals(two)) {
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    return false;
                }
            }
            return true;
        }

        #endregion
        
        public SelectionsElement Clone() {
			SelectionsElement result = new SelectionsElement();
			if (this.id != null) {
				result.id = (String) this.id.Clone();
			}
			if (this.selections != null) {
				// A new list of cloned entries, so edits to the clone's selections leave the
				// source untouched; a null list stays null.
				result.selections = new List<SelectionElement>();
				foreach (SelectionElement element in this.selections) {
					result.selections.Add(element.Clone());
				}				
			}
			return result;
		}        
	}
}
