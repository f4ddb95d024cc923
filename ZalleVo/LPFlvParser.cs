/*
 * Parses fixed-width lines by overriding the two methods the base parser uses to get column names
 * and record values. Each FieldSpecs entry is a "start,length" string with a zero-based start.
 * Every line is cut with Substring in list order.
 */
using System;
using System.Collections;
using Microsoft.VisualBasic;

namespace ZalleVo
{
    

    public class LPFlvParser :LPParser 
    {
        protected ArrayList gFieldSpecs = new ArrayList();
        public ArrayList FieldSpecs
        {
            get
            {
                return gFieldSpecs;
            }
            set
            {
                gFieldSpecs = value;
            }
        }
        public LPFlvParser()
        {
        }
        override public ArrayList GetFieldsFromFirstRecord()
        {
            ArrayList myFields = new ArrayList();
            if (FieldNames)
            {
                String[] pos;
                
                foreach (string record in FieldSpecs)
                {
                    pos = record.Split(',');
                    // Header names are cut from the first loaded line, so "0,5" takes its first
                    // five characters. A line shorter than start plus length throws.
                    myFields.Add(((string) (gStrings[0])).Substring(int.Parse(pos[0]), int.Parse(pos[1])));
                }
            }
            else
            {
                int i = 0;
                foreach (string record in FieldSpecs)
                {

                    // Without a header row, the columns are named felt0, felt1 and so on, one per
                    // field spec.
                    myFields.Add("felt" + i);
                    i = i + 1;
                }
            }
            return myFields;
        }

        protected override Array SplitRecord2Array(string astring)
        {
            ArrayList vals = new ArrayList();
            foreach (string record in FieldSpecs)
            {
                String[] pos;
                pos = record.Split(',');
                vals.Add(astring.Substring(int.Parse(pos[0]), int.Parse(pos[1])));

            }
            return vals.ToArray();

        }
    }
}
