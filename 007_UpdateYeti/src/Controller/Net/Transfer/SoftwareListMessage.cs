namespace UpdateYeti.Controller.Net.Transfer
{
    class SoftwareListMessage
    {
        public SoftwareMessage[] Applications { get; set; }
    }
}
