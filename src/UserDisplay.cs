/*
 * Fills a user's name, avatar, daubber and backer images from three kinds of player records, and
 * can preview a single avatar or daub. Image loading is asynchronous: each Execute call takes a
 * callback that recolors the image only if loading succeeded and the Image is still there. The
 * daub setter and the color avatar setter pick plain white when the asset's download is missing, a
 * dark translucent silhouette when the user doesn't own it, and the requested tint otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.absolute.data;
using System.Linq;

public class UserDisplay : MonoBehaviour
{
    [SerializeField] TMP_Text           _usernameText;
    [SerializeField] Image              _avatarImage;
    [SerializeField] Image              _daubImage;

    [SerializeField] AsyncAvatarImage   _avatarAsyncImage;
    [SerializeField] AsyncDaubberImage  _daubberAsyncImage;
    [SerializeField] AsyncBackerImage   _backerAsyncImage;

    public TMP_Text usernameText { get { return _usernameText; } }
    public Image avatarImage { get { return _avatarImage; } }
    public Image daubImage { get { return _daubImage; } }

    public void init(UserInfo userInfo){
        _usernameText.text = userInfo.Name;
        _avatarAsyncImage.Execute(userInfo.Avatar, (success) =>{
            // Unity's overloaded null check also catches an image destroyed before the load
            // finished; a failed load leaves the color untouched.
            if (_avatarImage != null && success)
            {
                _avatarImage.applyAvatarColor(userInfo.AvatarColor);
            }
        });
        _daubberAsyncImage.Execute(userInfo.Daubber, (success) =>{
            if (_daubImage != null && success)
            {
                _daubImage.applyDaubColor(userInfo.DaubColor);
            }
        });
        // The backer is loaded without a callback, so it gets no recoloring.
        _backerAsyncImage.Execute(userInfo.Backer);
    }
    /// <summary>
    /// Same flow as the UserInfo overload, reading the match player's fields.
    /// </summary>
    public void init(BingoPlayer playerInfo){
        _usernameText.text = playerInfo.username;
        _avatarAsyncImage.Execute(playerInfo.avatar, (success) =>{
            if (_avatarImage != null && success)
            {
                _avatarImage.applyAvatarColor(playerInfo.avatarColor);
            }
        });
        _daubberAsyncImage.Execute(playerInfo.daubber, (success)=>{
            if (_daubImage != null && success)
            {
                _daubImage.applyDaubColor(playerInfo.daubColor);
            }
        });
        _backerAsyncImage.Execute(playerInfo.backer);
    }
    /// <summary>
    /// Same flow again, reading the leaderboard entry's fields.
    /// </summary>
    public void init(LeaderboardPlayerContext leaderboardPlayer)
    {
        _usernameText.text = leaderboardPlayer.name;
        _avatarAsyncImage.Execute(leaderboardPlayer.avatar, (success) =>
        {
            if (_avatarImage != null && success)
            {
                _avatarImage.applyAvatarColor(leaderboardPlayer.avatarColor);
            }
        });
        _daubberAsyncImage.Execute(leaderboardPlayer.daubber, (success) =>
        {
            if (_daubImage != null && success)
            {
                _daubImage.applyDaubColor(leaderboardPlayer.daubColor);
            }
        });
        _backerAsyncImage.Execute(leaderboardPlayer.backer);
    }
    public void setDaub(int daubIndex, DaubContext.Color color = DaubContext.Color.RED)
    {
        _daubberAsyncImage.Execute(daubIndex, (success) => {
            if (_daubImage != null && success)
            {
                // A missing download shows untinted white rather than the locked look; daubIndex
                // must be a valid index into the daubbers collection.
                if (DownloadManager.instance.daubbers[daubIndex].missingDownload)
                {
                    _daubImage.color = Color.white;
                }
                else if (!UserInfo.instance.Collections.UnlockedDaubs.Contains(daubIndex))
                {
                    // Locked daubs become a black silhouette at about 60% opacity (155 of 255),
                    // with any previous material removed.
                    _daubImage.color = new Color32(0, 0, 0, 155);
                    _daubImage.material = null;
                }
                else
                {
                    _daubImage.applyDaubColor(color);
                }
            }
        });
    }
    /// <summary>
    /// Unlike the color overload, this variant skips the ownership check and applies the given
    /// material directly.
    /// </summary>
    public void setAvatar(int avatarIndex, Material material)
    {
        _avatarAsyncImage.Execute(avatarIndex, (success) => {
            if (_avatarImage != null && success)
            {
                if (DownloadManager.instance.avatars[avatarIndex].missingDownload)
                {
                    _avatarImage.color = Color.white;
                }
                else
                {
                    // Resetting to white keeps a tint left from an earlier locked state from
                    // mixing with the new material.
                    _avatarImage.color = Color.white;
                    _avatarImage.material = material;
                }
            }
        });
    }
    public void setAvatar(int avatarIndex, AvatarContext.Color color = AvatarContext.Color.NONE){
        _avatarAsyncImage.Execute(avatarIndex, (success) => {
            if (_avatarImage != null && success)
            {
                if (DownloadManager.instance.avatars[avatarIndex].missingDownload)
                {
                    _avatarImage.color = Color.white;
                }
                else if (!UserInfo.instance.Collections.avatarDictionary.ContainsKey(avatarIndex))
                {
                    _avatarImage.color = new Color32(0, 0, 0, 155);
                    _avatarImage.material = null;
                }
                else
                {
                    _avatarImage.applyAvatarColor(color);   
                }
            }
        });
    }
}
