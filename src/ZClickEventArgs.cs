namespace TaskNotifier
{
    using System;

    /// <summary>
    /// What a content click hands to ContentClick: a text and a number.
    /// </summary>
    public class ZClickEventArgs : EventArgs
    {
        private string _data;
        private int _number;

        public ZClickEventArgs(string zdata, int znumber)
        {
            this._data = zdata;
            this._number = znumber;
        }

        public string ZData
        {
            get { return this._data; }
        }

        public int ZNumber
        {
            get { return this._number; }
        }
    }
}
