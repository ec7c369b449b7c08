namespace MiniBar2k.Common
{
    /// <summary>
    /// Work that FoobarUI queues for its timer tick: a connection state, a list to show, a row
    /// to select.
    /// </summary>
    class fbuiQueueBase { }

    class fbuiQueueState : fbuiQueueBase
    {
        public fbcThreadState state;
        public fbuiQueueState(fbcThreadState _state) { state = _state; }
    }

    class fbuiQueueList : fbuiQueueBase
    {
        public int list;
        public fbuiQueueList(int _list) { list = _list; }
    }

    class fbuiQueueItem : fbuiQueueBase
    {
        public int list;
        public int track;
        public fbuiQueueItem(int _list, int _track) { list = _list; track = _track; }
    }
}
