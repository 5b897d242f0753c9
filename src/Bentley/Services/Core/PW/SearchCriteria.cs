/*
 * Reads the criteria rows stored for one saved query and exposes them as a read-only list of
 * criterion records. FromSearch selects the rows for a query ID into a server buffer, builds a
 * SearchCriterion from each row index, then frees the buffer. A query with no criteria yields an
 * empty list. Both types have default internal access and are reached through
 * SavedSearch.SearchCriteria.
 */
using System;
using System.Collections.Generic;

namespace Bentley.Services.Core.PW
{
    class SearchCriteria : System.Collections.ObjectModel.ReadOnlyCollection<SearchCriterion>
    {
        internal SearchCriteria(IList<SearchCriterion> list) : base(list) { }

        internal static SearchCriteria FromSearch(int queryId)
        {
            List<SearchCriterion> criteriaList = new List<SearchCriterion>();
            IntPtr queryCriResultsPtr = PWWrapper.aaApi_SQueryCriDataBufferSelect(queryId);
            int rowCount = PWWrapper.aaApi_DmsDataBufferGetCount(queryCriResultsPtr);

            for (int index = 0; index < rowCount; index++)
            {
                // Each criterion copies its values out of the buffer while it is built, which is
                // why freeing the buffer after the loop leaves the list intact.
                SearchCriterion crit = new SearchCriterion(queryCriResultsPtr, index);
                criteriaList.Add(crit);
            }

            PWWrapper.aaApi_DmsDataBufferFree(queryCriResultsPtr);

            return new SearchCriteria(criteriaList);
        }
    }

    class SearchCriterion
    {
        internal SearchCriterion(IntPtr bufferPointer, int index)
        {
            // Columns 1 to 10 are read by position; column 5 is read as a Guid and the rest as
            // numbers or strings, matching the property types below.
            QueryId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(bufferPointer, 1, index);
            CriterionId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(bufferPointer, 2, index);
            OrGroupNumber = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(bufferPointer, 3, index);
            Flags = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(bufferPointer, 4, index);
            PropertySet = PWWrapper.aaApi_DmsDataBufferGetGuidProperty(bufferPointer, 5, index);
            PropertyName = PWWrapper.aaApi_DmsDataBufferGetStringProperty(bufferPointer, 6, index);
            PropertyId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(bufferPointer, 7, index);
            Relation = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(bufferPointer, 8, index);
            FieldType = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(bufferPointer, 9, index);
            FieldName = PWWrapper.aaApi_DmsDataBufferGetStringProperty(bufferPointer, 10, index);
        }

        public string FieldName { get; private set; }
        public int FieldType { get; private set; }
        public int Relation { get; private set; }
        public int PropertyId { get; private set; }
        public string PropertyName { get; private set; }
        public Guid PropertySet { get; private set; }
        public int Flags { get; private set; }
        public int OrGroupNumber { get; private set; }
        public int CriterionId { get; private set; }
        public int QueryId { get; private set; }
     }
}
