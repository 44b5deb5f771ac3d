namespace DatabaseRepair
{
    /// <summary>
    /// One result row of CHECK TABLE or REPAIR TABLE, one property per returned column.
    /// </summary>
    public class DatabaseAnswer
    {
        public string Table { get; set; }
        public string Operation { get; set; }
        public string MessageType { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            return Table + " " + Operation + " " + MessageType + " " + Message;
        }

        //einer der wenigen Fälle bei dem ein Toolstring anders aussehen darf als der der Datenbank :)
        public string ToCsv()
        {
            // A message with a comma, quote or line break is quoted, the quote right after the comma.
            var message = Message != null && Message.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0
                ? "\"" + Message.Replace("\"", "\"\"") + "\""
                : " " + Message;
            return Table + ", " + Operation + ", " + MessageType + "," + message;
        }
    }
}
