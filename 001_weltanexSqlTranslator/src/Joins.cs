using System.Collections;
using System.Collections.Generic;

using weltanex.Common;

namespace weltanex.SqlTranslator
{
    /// <summary>The join conditions between two tables; their direction is relative to Table1 → Table2.</summary>
    public class Joins
    {
        public TreeNode Table1;
        public TreeNode Table2;
        public TreeNodeCollection Items = new TreeNodeCollection();
    }

    /// <summary>Join conditions grouped by table pair, in the order the pairs were met.</summary>
    public class JoinsCollection : IEnumerable<Joins>
    {
        List<Joins> joins = new List<Joins>();

        /// <summary>The conditions between the two tables in either order; a new pair is registered as table1 → table2.</summary>
        public TreeNodeCollection this[TreeNode table1, TreeNode table2]
        {
            get
            {
                Joins pair = Get(table1, table2);
                if (pair == null)
                {
                    pair = new Joins { Table1 = table1, Table2 = table2 };
                    joins.Add(pair);
                }
                return pair.Items;
            }
        }

        /// <summary>Whether the pair is registered the other way round.</summary>
        public bool IsReversed(TreeNode table1, TreeNode table2)
        {
            Joins pair = Get(table1, table2);
            return pair != null && pair.Table1 != table1;
        }

        Joins Get(TreeNode table1, TreeNode table2)
        {
            return joins.Find(j => (j.Table1 == table1 && j.Table2 == table2) || (j.Table1 == table2 && j.Table2 == table1));
        }

        public JoinsCollection Clone()
        {
            JoinsCollection clone = new JoinsCollection();
            foreach (Joins j in joins)
            {
                Joins copy = new Joins { Table1 = j.Table1, Table2 = j.Table2 };
                copy.Items.AddRange(j.Items);
                clone.joins.Add(copy);
            }
            return clone;
        }

        /// <summary>
        /// Orders the pairs so that each one, where possible, shares a table with the pairs before
        /// it, so the tables can be chained as "T1 JOIN T2 ON ... JOIN T3 ON ...".
        /// </summary>
        public void Sort()
        {
            List<Joins> rest = joins;
            List<TreeNode> placed = new List<TreeNode>();
            joins = new List<Joins>();
            while (rest.Count > 0)
            {
                Joins next = rest.Find(j => placed.Contains(j.Table1) || placed.Contains(j.Table2)) ?? rest[0];
                rest.Remove(next);
                joins.Add(next);
                placed.Add(next.Table1);
                placed.Add(next.Table2);
            }
        }

        /// <summary>All conditions of all pairs.</summary>
        public TreeNodeCollection GetAll()
        {
            TreeNodeCollection all = new TreeNodeCollection();
            foreach (Joins j in joins)
                all.AddRange(j.Items);
            return all;
        }

        public int CountAll()
        {
            return GetAll().Count;
        }

        public IEnumerator<Joins> GetEnumerator()
        {
            return joins.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
