/*
 * Exercises registration and membership calls against one shared test account. NUnit runs the
 * Order-tagged tests first, in ascending order: register testuser, find it by email, validate its
 * password, fetch it, then delete it. Each step relies on the account left by the earlier ones, so
 * reordering them or running one alone can fail. TestUpdateUser has no Order and works on a
 * separate user.
 */
using posttracker.Classes;
using System.Web.Security;
using NUnit.Framework;


namespace nUnitTests
{
    public class RegistrationTests
    {
        [Test]
        public void TestUpdateUser()
        {
            //инцилиазция
            var mem = new WebApiMembershipProvider();
            var user = new User { Email = "otheruser@mail.example", Id = 21};
            user.SetUserName("otheruser");
            Assert.DoesNotThrow(delegate()
                                    {
                                        mem.UpdateUser(user);
                                    });


        }
        [Test, Order(1)]
        public void TestRegisterUser()
        {
            //инцилиазция
            var user = new User { Password = "1234", Email = "testuser@mail.example"};
            user.SetUserName("testuser");
            var reg = new Registration();
            // Register takes the user by ref so it can write back the assigned Id, which the next
            // assertion requires to be positive.
            Assert.True(reg.Register(ref user) == MembershipCreateStatus.Success);
            Assert.Greater(user.Id, 0);

        }
        [Test, Order(2)]
        public void TestGetUserByEmail()
        {
            //инцилиазция
            var reg = new Registration();
            Assert.DoesNotThrow(delegate()
                                    {
                                        reg.GetUserByEmail("testuser@mail.example");
                                    });



        }
        [Test, Order(5)]
        public void TestDeleteUser()
        {

            var reg = new Registration();
            Assert.True(reg.DeleteUser("testuser@mail.example", false));

        }

        [Test, Order(3)]
        public void TestAuthUser()
        {
            var reg = new Registration();
            // The password must match the one registered in TestRegisterUser.
            Assert.True(reg.ValidateUser("testuser@mail.example", "1234"));
        }

        [Test, Order(4)]
        public void TestGetUser()
        {
            var reg = new Registration();
            Assert.True(reg.GetUser(1, true) != null);
            Assert.True(reg.GetUser("testuser", true) != null);

        }



    }
}
