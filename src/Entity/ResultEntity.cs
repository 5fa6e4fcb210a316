namespace RenreVia.Entity
{
    /// <summary>
    /// The answer of every server call: whether it succeeded, its message, its data and the url
    /// that was called.
    /// </summary>
    public class ResultEntity
    {
        public bool isOk { get; set; }
        public string msg { get; set; }
        public object data { get; set; }
        public string url { get; set; }

        public void LetIsOk(bool isOk)
        {
            this.isOk = isOk;
        }

        public void LetRequestFail()
        {
            this.isOk = false;
            this.msg = "请求失败";
        }

        public bool ReadIsOk()
        {
            return isOk;
        }
    }
}
