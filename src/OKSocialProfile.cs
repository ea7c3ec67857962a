/// <summary>
/// Copies an OKUserInfo into OK-specific fields and into the shared SocialProfile members; country
/// is taken from the location object, and gender becomes a numeric sex code.
/// </summary>
public class OKSocialProfile : SocialProfile
{
  public string uid;

  public string locale;

  public string first_name;

  public string last_name;

  public string name;

  public string gender;

  public string birthday;

  public string country;

  public string pic128x128;

  public long age;

  public OKSocialProfile()
  {
  }

  public void ReadFromOKProfile(Odnoklassniki.OKUserInfo userInfo)
  {
    uid = userInfo.uid;
    locale = userInfo.locale;
    first_name = userInfo.firstName;
    last_name = userInfo.lastName;
    name = userInfo.name;
    gender = userInfo.gender;
    birthday = userInfo.birthday;
    country = userInfo.location.country;
    pic128x128 = userInfo.pic128x128;
    age = userInfo.age;
    // The game reads every profile through SocialProfile's members.
    Uid = uid;
    FirstName = first_name;
    PictureUrl = pic128x128;
    Country = country;
    Age = (int)age;
    // "female" maps to 1, "male" to 2, and any other value, including null, to 0.
    Sex = gender == "female" ? 1 : (gender == "male" ? 2 : 0);
  }
}
