/*
 * Turns a link type and text into a button label, an optional service icon and a target address,
 * then opens that address on click. SetWebLink sets all three and remembers the type, which
 * OnClick reads to choose between opening directly and going through the external link panel;
 * Start applies the inspector default when its text is not empty. In jump run mode the button is
 * disabled and clicks do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public enum WebLinkType { none, website, twitter, instagram, facebook, linkedin, storePage }

[System.Serializable]
public class WebLink
{
    public WebLinkType type;
    public string link;
}

public class UIWebLinkLabelButton : UIButton
{
    public WebLink m_defaultLink;

    public Sprite m_webLinkSprite;
    public Sprite m_twitterLinkSprite;
    public Sprite m_instagramLinkSprite;
    public Sprite m_facebookLinkSprite;
    public Sprite m_linkedInLinkSprite;
    
    public UIImage m_linkTypeImage;

    /// <summary>
    /// Stays empty until SetWebLink runs.
    /// </summary>
    private string m_webAddress = "";
    private WebLinkType m_linkType;

    /// <summary>
    /// Target for storePage links; for that type the link text serves only as the label.
    /// </summary>
    public string m_storeLinkAddress = "";

    protected override void Start()
    {
        base.Start();

        if(m_defaultLink.link != "")
        {
            SetWebLink(m_defaultLink);
        }
    }

    public void SetWebLink(WebLink link)
    {
        m_linkType = link.type;
        // The two handle-style types prefix the label with @ and append the text to a fixed
        // service address, e.g. abc shows as @abc; website adds a scheme prefix, none uses the
        // text verbatim, and none and storePage hide the icon.
        switch (link.type)
        {
            case WebLinkType.none:
                m_buttonLabel.SetText(link.link);
                m_webAddress = link.link;
                m_linkTypeImage.SetVisible(false);
                break;

            case WebLinkType.website:
                m_buttonLabel.SetText(link.link);
                m_webAddress = "http://" + link.link;
                m_linkTypeImage.SetImage(m_webLinkSprite);
                m_linkTypeImage.SetVisible(true);
                break;

            case WebLinkType.twitter:
                m_buttonLabel.SetText("@" + link.link);
                m_webAddress = "http://www.twitter.com/" + link.link;
                m_linkTypeImage.SetImage(m_twitterLinkSprite);
                m_linkTypeImage.SetVisible(true);
                break;

            case WebLinkType.instagram:
                m_buttonLabel.SetText("@" + link.link);
                m_webAddress = "http://www.instagram.com/" + link.link;
                m_linkTypeImage.SetImage(m_instagramLinkSprite);
                m_linkTypeImage.SetVisible(true);
                break;

            case WebLinkType.facebook:
                m_buttonLabel.SetText(link.link);
                m_webAddress = "www.facebook.com/" + link.link;
                m_linkTypeImage.SetImage(m_facebookLinkSprite);
                m_linkTypeImage.SetVisible(true);
                break;

            case WebLinkType.linkedin:
                m_buttonLabel.SetText(link.link);
                m_webAddress = "www.linkedin.com/in/" + link.link;
                m_linkTypeImage.SetImage(m_linkedInLinkSprite);
                m_linkTypeImage.SetVisible(true);
                break;

            case WebLinkType.storePage:
                m_buttonLabel.SetText(link.link);
                m_webAddress = m_storeLinkAddress;
                m_linkTypeImage.SetVisible(false);
                break;
        }

        // Jump mode disables the button only after the link is set, so the label and icon still
        // show.
        if (GameSystem.Get().m_runMode == RunMode.jump)
        {
            SetEnabled(false);
        }
    }

    public void OnClick()
    {
        if (GameSystem.Get().m_runMode == RunMode.jump)
        {
            return; //No external opening of links for Jump mode
        }

        // Store pages open at once; every other type goes through the external link panel with the
        // address.
        if (m_linkType == WebLinkType.storePage)
        {
            Application.OpenURL(m_webAddress); //Store links don't need a warning.
        }
        else
        {
            UISystem.Get().m_externalLinkPanel.PopUpExternalLinkPanel(m_webAddress);
        }
    }
}
