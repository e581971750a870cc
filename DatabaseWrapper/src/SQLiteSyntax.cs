/*
 * Column positions for reading Row values by index; ErrorTable follows the column order of the
 * ERROR table created in DataBaseOperations.Initialize, so (int)ErrorTable.MESSAGE reads the
 * message column of a SELECT * row.
 */
namespace DatabaseWrapper
{
        /// <summary>
        /// Members 0 to 5 follow the MESSAGE table's column order; on a SELECT * FROM MESSAGE row,
        /// indexes 6 to 8 fall past its end and Row returns null.
        /// </summary>
        public enum MessageTable
        {
            ID          = 0, /*[PRIMARY KEY]*/
            CONTROLID   = 1, /*[CONTROLID]*/
            SAMPLEID    = 2,
            STATUS      = 3,
            TIMESTAMP   = 4,
            ELASPEDTIME = 5,
            LISCODE     = 6,
            DESCRIPTION = 7,
            TYPE        = 8,
        }

        public enum SegmentTable
        {
            ID          = 0, /*[PRIMARY KEY]*/
            CONTROLID   = 1, /*[CONTROLID]*/
            LISCODE     = 2,
            DESCRIPTION = 3,
            TYPE        = 4,
        }

        public enum ErrorTable
        {
            ID          = 0, /*[PRIMARY KEY]*/
            CONTROLID   = 1, /*[CONTROLID]*/
            DESCRIPTION = 2,
            DETAIL      = 3,
			MESSAGE     = 4,
            TIMESTAMP   = 5,
            SAMPLEID    = 6,
        }
}
