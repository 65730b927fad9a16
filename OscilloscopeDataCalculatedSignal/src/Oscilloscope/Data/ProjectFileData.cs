/*
 * Saves a project's display settings, its list of data files and its user formulas as XML. Save
 * writes the object's public fields through XmlSerializer, and Load reads them back into a new
 * object. UserFormulaData is the element type of the formula list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Oscilloscope.Data
{
    // Данные о пользовательских функциях
    public class UserFormulaData
    {
        /// <summary>
        /// Name and Unit become attributes of each formula element, and Formula becomes its text
        /// content.
        /// </summary>
        [XmlAttribute]
        public String Name;

        [XmlAttribute]
        public String Unit;

        [XmlText]
        public String Formula;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances while loading.
        /// </summary>
        public UserFormulaData()
        {
            
        }

        public UserFormulaData(String name, String formula, String unit)
        {
            Name = name;
            Unit = unit;
            Formula = formula;
        }
    }

    public class ProjectFileData
    {
        public double StrokeThickness;
        public double CursorThickness; 
        public Boolean  MarkersVisible;
        public Boolean  VectorOnlyDirection;
        public Boolean  VectorAxesVisible;
        public Boolean   VectorLabelsVisible;
        public Boolean   FrequencyValuesVisible;
        public Boolean UseBarsForDiscrete;
        public Boolean MoveVisibleCursor;
        public Boolean EnableChartVerticalResize;

        public Int32 ThemeColor;
        public Int32       Mode;

        /// <summary>
        /// Both lists start empty, so a new project saves empty lists and callers can add items
        /// without a null check.
        /// </summary>
        public List<String>          DataFiles = new List<String>();
        public List<UserFormulaData> UserFormulas = new List<UserFormulaData>();

        public void Save(string filePath)
        {
            var xmlSerializer = new XmlSerializer(typeof(ProjectFileData));
            // StreamWriter creates the file or overwrites an existing one, writing UTF-8.
            using (TextWriter writer = new StreamWriter(filePath))
            {
                xmlSerializer.Serialize(writer, this);
            }
        }

        /// <summary>
        /// Read and XML errors are not caught here.
        /// </summary>
        public static ProjectFileData Load(string filePath)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ProjectFileData));
            using (StreamReader sr = new StreamReader(filePath))
            {
                return xmlSerializer.Deserialize(sr) as ProjectFileData;
            }
        }
    }
}
