using System;
using System.Windows.Forms;

namespace RetroKelvin
{
    static class Program
    {
        // A library loaded from bytes is not found by later binds, so each one is kept here and
        // handed back instead of loading a second copy with its own types.
        static readonly System.Collections.Generic.Dictionary<string, System.Reflection.Assembly> _embedded = new System.Collections.Generic.Dictionary<string, System.Reflection.Assembly>();

        [STAThread]
        static void Main()
        {
            // Load embedded assemblies at runtime
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveEmbedded);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Any exception thrown while building or running the form ends up in this message box
            // instead of an unhandled crash dialog.
            try
            {
                Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show("The monitor could not start:\n\n" + ex.Message, "RetroKelvin", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Mono loads MainForm's field types, the embedded library's among them, when it compiles
        /// the method that creates the form, so that method must be compiled after the resolver is set.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void Run()
        {
            Application.Run(new MainForm());
        }

        /// <summary>
        /// Returning null tells the runtime this handler has no match, so normal probing continues
        /// and the load fails as usual.
        /// </summary>
        static System.Reflection.Assembly ResolveEmbedded(object sender, ResolveEventArgs args)
        {
            string name = new System.Reflection.AssemblyName(args.Name).Name;
            System.Reflection.Assembly loaded;
            if (_embedded.TryGetValue(name, out loaded)) return loaded;
            // Only the simple name is used, so any version or culture request maps to the same
            // embedded dll.
            string resourceName = "RetroKelvin.Embedded." + name + ".dll";
            System.Reflection.Assembly me = System.Reflection.Assembly.GetExecutingAssembly();
            using (System.IO.Stream stream = me.GetManifestResourceStream(resourceName))
            {
                if (stream == null) return null;
                byte[] data = new byte[stream.Length];
                int offset = 0;
                // Stream.Read may return fewer bytes than asked; loop until the buffer is full or
                // the stream ends early.
                while (offset < data.Length)
                {
                    int read = stream.Read(data, offset, data.Length - offset);
                    if (read <= 0) break;
                    offset += read;
                }
                loaded = System.Reflection.Assembly.Load(data);
                _embedded[name] = loaded;
                return loaded;
            }
        }
    }
}
