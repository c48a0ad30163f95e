namespace zenmerio.rdr.domain.dtos
{
    /// <summary>
    /// The recovery point a VM fails over to
    /// </summary>
    public class VMCrpDto
    {
        public int Id { get; set; }

        public string CRPRef { get; set; }
    }
}
