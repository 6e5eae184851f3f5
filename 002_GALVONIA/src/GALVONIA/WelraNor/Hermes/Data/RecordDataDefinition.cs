/*
 * Describes the ordered cell definitions of a record and compares two such descriptions by
 * content: same count and pairwise equal cells at each position.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GALVONIA.WelraNor.Hermes.Data
{
    internal class RecordDataDefinition
    {
        private IList<CellDefinition> _cells;

        internal RecordDataDefinition(IList<CellDefinition> cellDefinitions)
        {
            // The input list is copied, so later changes to the caller's list do not reach this
            // definition.
            _cells = new List<CellDefinition>(cellDefinitions);
        }

        /// <summary>
        /// Returns the internal list itself, so changes through it alter equality and hash results.
        /// </summary>
        internal IList<CellDefinition> Cells
        {
            get { return _cells; }
        }

        public static bool operator ==(RecordDataDefinition left, RecordDataDefinition right)
        {
            if (object.ReferenceEquals(left, right))
                return true;
            // Casting to object avoids calling this operator recursively for the null checks.
            if ((object)left == null || (object)right == null)
                return false;
            if (left._cells.Count != right._cells.Count)
                return false;
            for (int i = 0; i < left._cells.Count; ++i)
            {
                if (left._cells[i] != right._cells[i])
                    return false;
            }
            return true;
        }

        public static bool operator !=(RecordDataDefinition left, RecordDataDefinition right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is RecordDataDefinition && this == (RecordDataDefinition) obj;
        }

        public override int GetHashCode()
        {
            int result = 0;
            foreach (CellDefinition cell in _cells)
            {
                // Each step shifts the running hash left by two bits, ORs in the value shifted
                // right by 30, and XORs the next cell's hash, so cell order matters; with cell
                // hashes 1 then 1 the result goes 0, 1, then 4 ^ 1 = 5.
                result = (result << 2 | result >> (32 - 2)) ^ cell.GetHashCode();
            }
            return result;
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append("{ ");
            bool first = true;
            foreach (CellDefinition cell in _cells)
            {
                if (!first)
                {
                    result.Append(", ");
                }
                first = false;
                result.Append(cell);
            }
            result.Append(" }");
            return result.ToString();
        }
    }
}
