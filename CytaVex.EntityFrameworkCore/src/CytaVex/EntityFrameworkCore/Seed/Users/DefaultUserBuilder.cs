/*
 * Creates a user with one role, or returns the matching user already stored; the method adds
 * nothing only when the exact tenant, user name and email triple is found.
 */
using System.Linq;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using cytaVex.Authorization.Users;
using Microsoft.Extensions.Options;

namespace cytaVex.EntityFrameworkCore.Seed.Users
{
    public class DefaultUserBuilder
    {
        private readonly cytaVexDbContext _context;

        public DefaultUserBuilder(cytaVexDbContext context)
        {
            _context = context;
        }

        public User CreateDefaultUserIfNotExist(string userName, string email, string name, string surName, string password, int? tenantId,int roleId)
        {
          
            // All three must match, so the same user name with another email leads to a fresh
            // insert attempt.
            var existUser = _context.Users.IgnoreQueryFilters().FirstOrDefault(u => u.TenantId == tenantId && u.UserName == userName && u.EmailAddress == email);

            if (existUser == null)
            {
                var user = User.CreateTenantAdminUser(tenantId,email);
                user.UserName = userName;
                user.Name = name;
                user.Surname = surName;
                user.Password = new PasswordHasher<User>(new OptionsWrapper<PasswordHasherOptions>(new PasswordHasherOptions())).HashPassword(user, password);

                user.IsEmailConfirmed = true;
                user.IsActive = true;
                _context.Users.Add(user);

                // Saving here makes the database assign user.Id, which the UserRole row below
                // needs.
                _context.SaveChanges();

                _context.UserRoles.Add(new Abp.Authorization.Users.UserRole(tenantId, user.Id,roleId));
                _context.SaveChanges();
                _context.SaveChanges();

                return user;


            }
            else
            {
                // Returned as stored: name, password and role are not updated for an existing
                // user.
                return existUser;
            }

        }
    }
}
