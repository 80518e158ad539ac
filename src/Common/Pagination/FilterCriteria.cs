/*
 * Holds one filter (property, operation and value, all as text) and optional sort columns, each
 * paired with a flag that the tests set to true for ascending.
 */
using System;
using System.Collections.Generic;

namespace Butterfly.Common.Pagination
{
    public sealed class FilterCriteria
    {
        public string Property { get; set; }
        public string Operation { get; set; }
        public string Value { get; set; }
        public IEnumerable<Tuple<string, bool>> SortColumns { get; set; }
    }
}
