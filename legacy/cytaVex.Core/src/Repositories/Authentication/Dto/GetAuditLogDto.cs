/*
 * An audit log row for display; Time is already text, and UserName sits beside UserId.
 */
using System.Dynamic;

namespace cytaVex.Repositories.Authentication.Dto;

public class GetAuditLogDto
{
    public long Id { get; set; }
    public long UserId { get; set; }
    public string Name { get; set; }
    public string UserName { get; set; }
    public string ServiceName { get; set; }
    public string Time { get; set; }
}
