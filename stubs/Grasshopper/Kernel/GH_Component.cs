// Stand-in for Grasshopper's SDK: Grasshopper is the host that loads the plug-ins and is not rebuilt.
// Components, parameters and the host's part of a solution, under Grasshopper's own member names:
// SetPersistentData, AddSource, CollectData and ComputeData let a short program do what the canvas does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess
    {
        item,
        list,
        tree
    }

    public enum GH_RuntimeMessageLevel
    {
        Blank,
        Remark,
        Warning,
        Error
    }

    public enum GH_Exposure
    {
        hidden = -1,
        primary = 2,
        secondary = 4,
        tertiary = 8,
        quarternary = 16
    }

    public enum GH_ParameterSide
    {
        Input,
        Output
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => null;
        public virtual Bitmap Icon => null;
        public virtual string Description => null;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => null;
        public virtual string AuthorContact => null;
        public virtual string AssemblyVersion => null;
    }

    public interface IGH_Param
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        IList<IGH_Param> Sources { get; }
        IGH_Structure VolatileData { get; }
        void AddSource(IGH_Param source);
        void SetPersistentData(params object[] values);
        void CollectData();
        void ClearData();
    }

    public abstract class GH_Param<T> : IGH_Param where T : class, IGH_Goo
    {
        private readonly GH_Structure<IGH_Goo> m_data = new GH_Structure<IGH_Goo>();
        private List<IGH_Goo> m_persistent = new List<IGH_Goo>();

        /// <summary>
        /// Category and subcategory are dropped here; Grasshopper keeps them in the parameter's
        /// instance description.
        /// </summary>
        protected GH_Param(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Access = access;
        }

        public abstract Guid ComponentGuid { get; }
        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public IList<IGH_Param> Sources { get; } = new List<IGH_Param>();
        public IGH_Structure VolatileData => m_data;

        public void AddSource(IGH_Param source) => Sources.Add(source);

        public void SetPersistentData(params object[] values) => m_persistent = values.Select(Wrap).ToList();

        /// <summary>Fills the data from the sources' data, path by path, or else from the persistent data.</summary>
        public void CollectData()
        {
            m_data.Clear();
            if (Sources.Count == 0)
                m_persistent.ForEach(goo => m_data.Append(goo, new GH_Path(0)));
            foreach (IGH_Param source in Sources)
                Append(source.VolatileData, m_data);
        }

        public void ClearData() => m_data.Clear();

        internal static void Append(IGH_Structure from, GH_Structure<IGH_Goo> to)
        {
            for (int p = 0; p < from.PathCount; p++)
            {
                List<IGH_Goo> branch = to.EnsurePath(from.Paths[p]);
                branch.AddRange(from.get_Branch(p).Cast<IGH_Goo>());
            }
        }

        /// <summary>Goo stays as it is; other values are wrapped as Grasshopper wraps them.</summary>
        internal static IGH_Goo Wrap(object value)
        {
            switch (value)
            {
                case null: return null;
                case IGH_Goo goo: return goo;
                case string text: return new GH_String(text);
                case double number: return new GH_Number(number);
                case int integer: return new GH_Integer(integer);
                case bool boolean: return new GH_Boolean(boolean);
                default: return new GH_ObjectWrapper(value);
            }
        }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int paramIndex, object data);
        bool SetDataList(int paramIndex, IEnumerable data);
        bool SetDataTree(int paramIndex, IGH_Structure tree);
    }

    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        bool CanRemoveParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        bool DestroyParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        public bool RegisterInputParam(IGH_Param new_param) => RegisterInputParam(new_param, Input.Count);

        public bool RegisterInputParam(IGH_Param new_param, int index)
        {
            Input.Insert(index, new_param);
            return true;
        }

        public bool RegisterOutputParam(IGH_Param new_param)
        {
            Output.Add(new_param);
            return true;
        }

        public void OnParametersChanged()
        {
        }
    }

    public abstract class GH_Component
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> m_messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        public Bitmap Icon_24x24 => Icon;
        protected virtual Bitmap Icon => null;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => m_messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => m_messages.Where(m => m.Key == level).Select(m => m.Value).ToList();

        /// <summary>Only marks the component for the host's next solution; nothing is solved here.</summary>
        public void ExpireSolution(bool recompute)
        {
        }

        public void CollectData() => Params.Input.ForEach(input => input.CollectData());

        /// <summary>
        /// Runs SolveInstance with Grasshopper's data matching: item inputs longest-list, one run per item;
        /// list inputs give all their items to every run; tree inputs their whole tree.
        /// </summary>
        public void ComputeData()
        {
            m_messages.Clear();
            Params.Output.ForEach(output => output.ClearData());
            // Items are counted over all branches flattened, unlike Grasshopper, which matches
            // item inputs branch by branch along their paths. An empty item input still allows a
            // run here, whereas Grasshopper skips SolveInstance and warns when a non-optional
            // input collected no data.
            int runs = Params.Input.Where(input => input.Access == GH_ParamAccess.item)
                .Select(input => input.VolatileData.AllData(true).Count())
                .DefaultIfEmpty(1)
                .Max();
            for (int run = 0; run < Math.Max(1, runs); run++)
                SolveInstance(new DataAccess(this, run));
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(GH_Component owner)
                : base(owner.Params.Input)
            {
            }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(GH_Component owner)
                : base(owner.Params.Output)
            {
            }
        }

        public abstract class GH_ParamManager
        {
            private readonly List<IGH_Param> m_params;

            internal GH_ParamManager(List<IGH_Param> parameters)
            {
                m_params = parameters;
            }

            public IGH_Param this[int index] => m_params[index];

            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
            {
                parameter.Name = name;
                parameter.NickName = nickname;
                parameter.Description = description;
                parameter.Access = access;
                m_params.Add(parameter);
                return m_params.Count - 1;
            }

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddTransformParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) => Add(name, nickname, description, access, @default);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => Add(name, nickname, description, access, @default);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => Add(name, nickname, description, access, @default);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<int> @default) => Add(name, nickname, description, access, @default.Cast<object>().ToArray());
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => Add(name, nickname, description, access, @default);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<bool> @default) => Add(name, nickname, description, access, @default.Cast<object>().ToArray());
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, Color @default) => Add(name, nickname, description, access, @default);

            private int Add(string name, string nickname, string description, GH_ParamAccess access, params object[] defaults)
            {
                // Every typed Add...Parameter registers a generic parameter, so incoming goo is
                // kept as it arrives; Grasshopper makes a typed parameter, such as Param_Number,
                // that casts its data while collecting.
                int index = AddParameter(new Param_GenericObject(), name, nickname, description, access);
                m_params[index].SetPersistentData(defaults);
                return index;
            }
        }

        private sealed class DataAccess : IGH_DataAccess
        {
            private readonly GH_Component m_owner;
            private readonly int m_run;

            public DataAccess(GH_Component owner, int run)
            {
                m_owner = owner;
                m_run = run;
            }

            public bool GetData<T>(int index, ref T destination)
            {
                List<IGH_Goo> items = m_owner.Params.Input[index].VolatileData.AllData(true).ToList();
                return items.Count > 0 && Convert(items[Math.Min(m_run, items.Count - 1)], ref destination);
            }

            public bool GetDataList<T>(int index, List<T> list)
            {
                List<IGH_Goo> items = m_owner.Params.Input[index].VolatileData.AllData(true).ToList();
                foreach (IGH_Goo goo in items)
                {
                    T value = default(T);
                    if (Convert(goo, ref value))
                        list.Add(value);
                }
                return items.Count > 0;
            }

            public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
            {
                IGH_Structure data = m_owner.Params.Input[index].VolatileData;
                tree = new GH_Structure<T>();
                for (int p = 0; p < data.PathCount; p++)
                    tree.EnsurePath(data.Paths[p]).AddRange(data.get_Branch(p).OfType<T>());
                return true;
            }

            public bool SetData(int paramIndex, object data)
            {
                IGH_Param output = m_owner.Params.Output[paramIndex];
                Data(paramIndex).Append(GH_Param<IGH_Goo>.Wrap(data), new GH_Path(output.Access == GH_ParamAccess.list ? m_run : 0));
                return true;
            }

            public bool SetDataList(int paramIndex, IEnumerable data)
            {
                Data(paramIndex).EnsurePath(new GH_Path(m_run)).AddRange(data.Cast<object>().Select(GH_Param<IGH_Goo>.Wrap));
                return true;
            }

            public bool SetDataTree(int paramIndex, IGH_Structure tree)
            {
                GH_Param<IGH_Goo>.Append(tree, Data(paramIndex));
                return true;
            }

            private GH_Structure<IGH_Goo> Data(int paramIndex) => (GH_Structure<IGH_Goo>)m_owner.Params.Output[paramIndex].VolatileData;

            /// <summary>The goo itself when it is a T, else what its CastTo gives, else what a new T goo's CastFrom gives.</summary>
            private bool Convert<T>(IGH_Goo goo, ref T destination)
            {
                if (goo is T direct)
                {
                    destination = direct;
                    return true;
                }
                T cast = default(T);
                if (goo.CastTo(ref cast))
                {
                    destination = cast;
                    return true;
                }
                if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && typeof(T).GetConstructor(Type.EmptyTypes) != null)
                {
                    IGH_Goo target = (IGH_Goo)Activator.CreateInstance(typeof(T));
                    if (target.CastFrom(goo))
                    {
                        destination = (T)target;
                        return true;
                    }
                }
                m_owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + goo.TypeName + " to " + typeof(T).Name);
                return false;
            }
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_GenericObject : GH_Param<IGH_Goo>
    {
        public Param_GenericObject()
            : base("Generic Data", "Generic", "Contains a collection of generic data", "Params", "Primitive", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid => new Guid("5d9a8f4e-2c61-4b8e-9f0a-3e7c1b2d4a60");
    }
}
