// Stand-in for Grasshopper's SDK: data trees, a list of branches each under its path.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path
    {
        private readonly int[] m_indices;

        public GH_Path(params int[] args)
        {
            m_indices = args;
        }

        public GH_Path AppendElement(int element) => new GH_Path(m_indices.Concat(new[] { element }).ToArray());

        public override bool Equals(object obj) => obj is GH_Path other && m_indices.SequenceEqual(other.m_indices);

        public override int GetHashCode() => m_indices.Aggregate(17, (hash, index) => hash * 31 + index);

        public override string ToString() => "{" + string.Join(";", m_indices) + "}";
    }

    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        int PathCount { get; }
        int DataCount { get; }
        IList get_Branch(int index);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
    }

    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        /// <summary>
        /// Branches stay in the order their paths were first appended, whereas Grasshopper's
        /// GH_Structure keeps its paths sorted.
        /// </summary>
        private readonly List<GH_Path> m_paths = new List<GH_Path>();
        private readonly List<List<T>> m_branches = new List<List<T>>();

        public IList<GH_Path> Paths => m_paths;
        public IList<List<T>> Branches => m_branches;
        public int PathCount => m_paths.Count;
        public int DataCount => m_branches.Sum(branch => branch.Count);

        public IList get_Branch(int index) => m_branches[index];

        public IEnumerable<IGH_Goo> AllData(bool skipNulls) => m_branches.SelectMany(branch => branch).Cast<IGH_Goo>().Where(goo => !skipNulls || goo != null);

        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);

        public List<T> EnsurePath(GH_Path path)
        {
            int index = m_paths.IndexOf(path);
            if (index >= 0)
                return m_branches[index];
            m_paths.Add(path);
            m_branches.Add(new List<T>());
            return m_branches[m_branches.Count - 1];
        }

        public void Clear()
        {
            m_paths.Clear();
            m_branches.Clear();
        }
    }
}
