/*
 * Id and display-name pair; ClientAppService fills Name as first name, space, last name.
 */
using System;

namespace cytaVex.Projects.Clients.Dtos
{
    public class SelectItemDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
