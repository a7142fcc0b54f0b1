// Stand-in for Kitware.VTK core: vtkObjectBase/vtkObject (events, Modified) and the pipeline plumbing of vtkAlgorithm.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Kitware.VTK
{
    public class vtkObjectBase : IDisposable
    {
        public void Dispose() { Release(); GC.SuppressFinalize(this); }
        /// <summary>Frees what the object holds outside the managed heap (the holders also free it when finalized).</summary>
        internal virtual void Release() { }
    }

    public class vtkObjectEventArgs : EventArgs { }

    public class vtkObject : vtkObjectBase
    {
        public delegate void vtkObjectEventHandler(vtkObject sender, vtkObjectEventArgs e);
#pragma warning disable CS0067 // InteractionEvt (the box widget's handles) and RenderEvt (an interactor that renders) never come: nothing is shown.
        public event vtkObjectEventHandler ModifiedEvt, CharEvt, KeyPressEvt, KeyReleaseEvt, LeftButtonPressEvt, RenderEvt,
            InteractionEvt, StartWindowLevelEvt, EndWindowLevelEvt, WindowLevelEvt, MouseMoveEvt,
            MouseWheelForwardEvt, MouseWheelBackwardEvt, LeaveEvt;
#pragma warning restore CS0067

        /// <summary>Raises the user-input event of that name (the window control's mouse and keys).</summary>
        internal void Fire(string name)
        {
            vtkObjectEventHandler h;
            switch (name)
            {
                case "Char": h = CharEvt; break;
                case "KeyPress": h = KeyPressEvt; break;
                case "KeyRelease": h = KeyReleaseEvt; break;
                case "LeftButtonPress": h = LeftButtonPressEvt; break;
                case "StartWindowLevel": h = StartWindowLevelEvt; break;
                case "EndWindowLevel": h = EndWindowLevelEvt; break;
                case "WindowLevel": h = WindowLevelEvt; break;
                case "MouseMove": h = MouseMoveEvt; break;
                case "MouseWheelForward": h = MouseWheelForwardEvt; break;
                case "MouseWheelBackward": h = MouseWheelBackwardEvt; break;
                default: h = LeaveEvt; break;
            }
            h?.Invoke(this, new vtkObjectEventArgs());
        }

        public static void GlobalWarningDisplayOff() { }

        public virtual void Modified() { ModifiedEvt?.Invoke(this, new vtkObjectEventArgs()); }

        /// <summary>Values set on the object, by name without Set/On/Off ("SetColor" and "ShadeOn" keep "Color" and "Shade").</summary>
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>Keeps a value set through the calling member; On/Off members keep 1/0.</summary>
        protected void Keep(object value, [CallerMemberName] string member = "")
        {
            string key = member.StartsWith("Set") ? member.Substring(3) : member;
            if (key.EndsWith("On")) { key = key.Substring(0, key.Length - 2); value = 1; }
            else if (key.EndsWith("Off")) { key = key.Substring(0, key.Length - 3); value = 0; }
            values[key] = value;
        }

        protected void Flag([CallerMemberName] string member = "") { Keep(null, member); }

        /// <summary>A kept value, also for the window control, picking and camera fit.</summary>
        internal T Kept<T>(string key, T fallback) { return values.TryGetValue(key, out object v) && v is T t ? t : fallback; }
    }

    public class vtkInformation : vtkObject { }

    public class vtkAlgorithmOutput : vtkObject
    {
        internal readonly vtkAlgorithm Producer;
        internal vtkAlgorithmOutput(vtkAlgorithm producer) { Producer = producer; }
    }

    /// <summary>
    /// Inputs are data objects or other algorithms' output ports. Update brings every upstream producer
    /// up to date, then runs this algorithm's Execute, which sets the output.
    /// </summary>
    public class vtkAlgorithm : vtkObject
    {
        readonly List<List<object>> ports = new List<List<object>>();
        vtkAlgorithmOutput outputPort;
        protected vtkDataObject output;

        List<object> Port(int port)
        {
            while (ports.Count <= port) ports.Add(new List<object>());
            return ports[port];
        }

        public vtkAlgorithmOutput GetOutputPort() { return outputPort ?? (outputPort = new vtkAlgorithmOutput(this)); }
        public void SetInputConnection(vtkAlgorithmOutput input) { Port(0).Clear(); if (input != null) Port(0).Add(input); }
        public void AddInputConnection(vtkAlgorithmOutput input) { AddInputConnection(0, input); }
        public void AddInputConnection(int port, vtkAlgorithmOutput input) { Port(port).Add(input); }
        public void RemoveAllInputConnections(int port) { Port(port).Clear(); }
        public void SetInputData(vtkDataObject input) { Port(0).Clear(); if (input != null) Port(0).Add(input); }
        public void UpdateInformation() { }

        public virtual void Update()
        {
            foreach (List<object> port in ports)
                foreach (object input in port)
                    (input as vtkAlgorithmOutput)?.Producer.Update();
            Execute();
        }

        public vtkDataObject GetOutputDataObject(int port) { return output ?? (output = NewOutput()); }

        /// <summary>The inputs of a port as set: data objects or upstream output ports.</summary>
        internal List<object> Sources() { return Port(0); }

        protected virtual vtkDataObject NewOutput() { return null; }
        protected virtual void Execute() { }

        /// <summary>The data on an input port, whether set directly or produced upstream.</summary>
        protected IEnumerable<vtkDataObject> Inputs()
        {
            foreach (object input in Port(0))
            {
                vtkDataObject data = input as vtkDataObject ?? ((vtkAlgorithmOutput)input).Producer.GetOutputDataObject(0);
                if (data != null) yield return data;
            }
        }

        protected internal vtkDataObject Input()
        {
            foreach (vtkDataObject data in Inputs()) return data;
            return null;
        }
    }

    public class vtkPolyDataAlgorithm : vtkAlgorithm
    {
        protected override vtkDataObject NewOutput() { return new vtkPolyData(); }
        public vtkPolyData GetOutput() { return (vtkPolyData)GetOutputDataObject(0); }
        protected vtkPolyData InputPolyData() { return Input() as vtkPolyData ?? new vtkPolyData(); }
    }

    public class vtkImageAlgorithm : vtkAlgorithm
    {
        protected override vtkDataObject NewOutput() { return new vtkImageData(); }
        public vtkImageData GetOutput() { return (vtkImageData)GetOutputDataObject(0); }
    }
}
