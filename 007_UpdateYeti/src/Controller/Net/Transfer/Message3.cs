namespace UpdateYeti.Controller.Net.Transfer
{
    class Message3
    {
        public Message2SoftwareClass[] Applications { get; set; }
    }
}
