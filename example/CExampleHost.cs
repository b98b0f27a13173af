/*
 * Runs the e-mail quad plug-in in a stand-alone WPF window. It builds an 800x600 main canvas,
 * registers it with CQuadEnvironment, places a 400x400 white display canvas at (200,100) inside
 * it, then loads hs_client_quad_email.dll from the program folder. The plug-in gets its id and
 * name, then design, project and user data, and only then run on the display and show. A check box
 * switches the quad's config mode, and closing the window clears and halts it.
 */
namespace example
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using hs_client_framework;

    /// <summary>
    /// The host's part: a window whose top canvas holds the quad's display canvas. It loads the
    /// plug-in as the host does and feeds it design, project and user data.
    /// </summary>
    class CExampleHost : Window
    {
        /// <summary>
        /// The same id goes to init and to loadUserDef, so the user data read belongs to this quad.
        /// </summary>
        const int quadId = 1;

        IQuadContent myQuad;

        [STAThread]
        static void Main()
        {
            new Application().Run(new CExampleHost());
        }

        CExampleHost()
        {
            String dir = AppDomain.CurrentDomain.BaseDirectory;

            Canvas mainCanvas = new Canvas();
            mainCanvas.Width = 800;
            mainCanvas.Height = 600;
            mainCanvas.Background = Brushes.LightGray;
            // Set before the plug-in is created, since the quad's popups read this canvas to size
            // and center themselves over the whole window.
            CQuadEnvironment._item.mainCanvas = mainCanvas;
            Content = mainCanvas;
            SizeToContent = SizeToContent.WidthAndHeight;
            Title = "hs_client_quad_email";

            Canvas quadCanvas = new Canvas();
            Canvas.SetLeft(quadCanvas, 200);
            Canvas.SetTop(quadCanvas, 100);
            mainCanvas.Children.Add(quadCanvas);

            Canvas display = new Canvas();
            display.Width = 400;
            display.Height = 400;
            display.Background = Brushes.White;
            quadCanvas.Children.Add(display);

            CheckBox config = new CheckBox();
            config.Content = "config mode";
            mainCanvas.Children.Add(config);

            Assembly plugin = Assembly.LoadFrom(Path.Combine(dir, "hs_client_quad_email.dll"));
            // Takes the first type in the plug-in that implements IQuadContent; First throws
            // InvalidOperationException when there is none.
            Type quadType = plugin.GetTypes().First(t => typeof(IQuadContent).IsAssignableFrom(t));
            myQuad = (IQuadContent)Activator.CreateInstance(quadType);

            myQuad.init(quadId, "E-Mail");
            myQuad.onDesignData(File.ReadAllBytes(Path.Combine(dir, "design.xml")));
            myQuad.onProjectData(File.ReadAllBytes(Path.Combine(dir, "project.xml")));
            myQuad.onUserDefData(CQuadEnvironment._item.loadUserDef(quadId));
            myQuad.run(display);
            myQuad.show(0);

            // IsChecked is a nullable bool, so the comparison maps null to false.
            config.Click += (s, e) => myQuad.onSetConfigState(config.IsChecked == true);
            Closed += (s, e) =>
            {
                myQuad.clear();
                myQuad.onHaltPlugin();
            };
        }
    }
}
