// Stand-in for the host client's framework: the interface by which the host drives a quad plug-in.
namespace hs_client_framework
{
    using System;
    using System.Windows.Controls;

    public interface IQuadContent
    {
        void init(int _id, String _title);
        int _id { get; set; }
        String _title { get; set; }

        void onBroadcast(String _msg, String _value);
        void onHaltPlugin();

        void onDesignData(byte[] _data);
        void onProjectData(byte[] _data);
        void onUserDefData(byte[] _data);

        void run(Canvas _display);
        void show(int _pos);
        void clear();
        void onSetConfigState(bool _state);
        void onAbortAction();
    }

    /// <summary>
    /// Design data of a quad's sub control; the plug-in only declares a field of it.
    /// </summary>
    public class CQuadSubControlData
    {
    }
}
