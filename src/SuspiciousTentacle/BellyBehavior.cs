/*
 * Keeps a belly mesh, the first child of the object this component sits on, sized and tinted to
 * match a character body. Awake shrinks the child to its starting scale and calls ColorBelly,
 * which picks a tint from the body's name and skin name and writes it to the child's material.
 * Each LateUpdate asks ST for the body's growth progress and eases the child's scale toward a
 * point between the starting scale and full size. Other code has to set parentBody and ST before
 * the tint or the growth takes effect.
 */
using UnityEngine;
using RoR2;
using BepInEx;
using R2API;
using Mono.Cecil;
using System.Runtime.CompilerServices;

namespace SuspiciousTentacle
{
    class BellyBehavior : MonoBehaviour
    {
        /// <summary>
        /// Starting tint. It is the same grey that ColorBelly gives to bodies it does not single
        /// out, and it is overwritten on every ColorBelly call that gets past the parentBody check.
        /// </summary>
        private Color BaseColor = new Color(0.2f, 0.2f, 0.2f, 1f);

        /// <summary>
        /// The character whose body and skin choose the tint and whose growth progress drives the
        /// scale. Both ColorBelly and LateUpdate do nothing while it is unset or destroyed.
        /// </summary>
        internal CharacterBody parentBody;

        /// <summary>
        /// Cached child object. LateUpdate checks it before scaling, so a missing child leaves
        /// scaling off.
        /// </summary>
        private GameObject localBelly;
        private Renderer bellyRend;

        /// <summary>
        /// Source of growth progress read in LateUpdate. While it is null the belly keeps whatever
        /// scale it already has.
        /// </summary>
        internal SuspiciousTentacle ST;

        public void Awake()
        {

            Transform child = transform.GetChild(0);

            if (child)
            {
                // This is the same vector LateUpdate uses as the zero-progress end of its lerp, so
                // the belly starts at the smallest size it can grow from.
                child.localScale = new Vector3(0.2f, 0.25f, 0.5f);
                localBelly = child.gameObject;
                bellyRend = localBelly.GetComponent<Renderer>();
            }

            // This only tints if parentBody is already assigned at this point. Otherwise
            // ColorBelly returns at once and the material keeps its colour until ColorBelly is
            // called again.
            ColorBelly();
        }

        /// <summary>
        /// Chooses BaseColor in two steps: the body name picks a character, then that body's
        /// current skin name picks one of two tints. A skin name not listed for a known body gives
        /// black. ToolbotBody, TreebotBody and any unlisted body get the same 0.2 grey as the
        /// field's starting value.
        /// </summary>
        public void ColorBelly()
        {
            if (!parentBody) return;
            switch (BodyCatalog.GetBodyName(parentBody.bodyIndex))
            {
                case "CommandoBody":
                    // The skin def is looked up by both the body index and the body's skin index,
                    // and only its name is compared against the cases below.
                    switch (SkinCatalog.GetBodySkinDef(parentBody.bodyIndex, (int)parentBody.skinIndex).name)
                    {
                        case "skinCommandoDefault":
                            BaseColor = new Color(0.15686274509803921568627450980392f, 0.15686274509803921568627450980392f, 0.15686274509803921568627450980392f);
                            break;
                        case "skinCommandoAlt":
                            BaseColor = new Color(0.19607843137254901960784313725490f, 0.17647058823529411764705882352941f, 0.15686274509803921568627450980392f);
                            break;
                        default:
                            BaseColor = new Color(0f, 0f, 0f);
                            break;
                    }
                    break;
                case "CaptainBody":
                    switch (SkinCatalog.GetBodySkinDef(parentBody.bodyIndex, (int)parentBody.skinIndex).name)
                    {
                        case "skinCaptainDefault":
                            BaseColor = new Color(0.39215686274509803921568627450980f, 0.39215686274509803921568627450980f, 0.39215686274509803921568627450980f);
                            break;
                        case "skinCaptainAlt":
                            BaseColor = new Color(0.74509803921568627450980392156863f, 0.74509803921568627450980392156863f, 0.74509803921568627450980392156863f);
                            break;
                        default:
                            BaseColor = new Color(0f, 0f, 0f);
                            break;
                    }
                    break;
                case "CrocoBody":
                    switch (SkinCatalog.GetBodySkinDef(parentBody.bodyIndex, (int)parentBody.skinIndex).name)
                    {
                        case "skinCrocoDefault":
                            BaseColor = new Color(0.23529411764705882352941176470588f, 0.09803921568627450980392156862745f, 0.15686274509803921568627450980392f);
                            break;
                        case "skinCrocoAlt":
                            BaseColor = new Color(0.31372549019607843137254901960784f, 0.33333333333333333333333333333333f, 0.39215686274509803921568627450980f);
                            break;
                        default:
                            BaseColor = new Color(0f, 0f, 0f);
                            break;
                    }
                    break;
                case "EngiBody":
                    switch (SkinCatalog.GetBodySkinDef(parentBody.bodyIndex, (int)parentBody.skinIndex).name)
                    {
                        case "skinEngiDefault":
                            BaseColor = new Color(0.09803921568627450980392156862745f, 0.05490196078431372549019607843137f, 0.23529411764705882352941176470588f);
                            break;
                        case "skinEngiAlt":
                            BaseColor = new Color(0.16862745098039215686274509803922f, 0.19607843137254901960784313725490f, 0.15686274509803921568627450980392f);
                            break;
                        default:
                            BaseColor = new Color(0f, 0f, 0f);
                            break;
                    }
                    break;
                case "HuntressBody":
                    switch (SkinCatalog.GetBodySkinDef(parentBody.bodyIndex, (int)parentBody.skinIndex).name)
                    {
                        case "skinHuntressDefault":
                            BaseColor = new Color(0.07843137254901960784313725490196f, 0.09803921568627450980392156862745f, 0.11764705882352941176470588235294f);
                            break;
                        case "skinHuntressAlt":
                            BaseColor = new Color(0.19607843137254901960784313725490f, 0.09803921568627450980392156862745f, 0.15686274509803921568627450980392f);
                            break;
                        default:
                            BaseColor = new Color(0f, 0f, 0f);
                            break;
                    }
                    break;
                case "LoaderBody":
                    switch (SkinCatalog.GetBodySkinDef(parentBody.bodyIndex, (int)parentBody.skinIndex).name)
                    {
                        case "skinLoaderDefault":
                            BaseColor = new Color(0.07058823529411764705882352941177f, 0.09019607843137254901960784313725f, 0.09411764705882352941176470588235f);
                            break;
                        case "skinLoaderAlt":
                            BaseColor = new Color(0.07058823529411764705882352941177f, 0.09019607843137254901960784313725f, 0.21176470588235294117647058823529f);
                            break;
                        default:
                            BaseColor = new Color(0f, 0f, 0f);
                            break;
                    }
                    break;
                case "MageBody":
                    switch (SkinCatalog.GetBodySkinDef(parentBody.bodyIndex, (int)parentBody.skinIndex).name)
                    {
                        case "skinMageDefault":
                            BaseColor = new Color(0.05098039215686274509803921568627f, 0.05882352941176470588235294117647f, 0.06666666666666666666666666666667f);
                            break;
                        case "skinMageAlt":
                            BaseColor = new Color(0.05882352941176470588235294117647f, 0.07843137254901960784313725490196f, 0.09803921568627450980392156862745f);
                            break;
                        default:
                            BaseColor = new Color(0f, 0f, 0f);
                            break;
                    }
                    break;
                case "MercBody":
                    switch (SkinCatalog.GetBodySkinDef(parentBody.bodyIndex, (int)parentBody.skinIndex).name)
                    {
                        case "skinMercDefault":
                            BaseColor = new Color(0.08235294117647058823529411764706f, 0.09803921568627450980392156862745f, 0.16862745098039215686274509803922f);
                            break;
                        case "skinMercAlt":
                            BaseColor = new Color(0.15686274509803921568627450980392f, 0f, 0f);
                            break;
                        default:
                            BaseColor = new Color(0f, 0f, 0f);
                            break;
                    }
                    break;
                // These two bodies are named separately but get exactly the same grey as the
                // default case.
                case "ToolbotBody":
                    BaseColor = new Color(0.2f, 0.2f, 0.2f, 1f);
                    break;
                case "TreebotBody":
                    BaseColor = new Color(0.2f, 0.2f, 0.2f, 1f);
                    break;
                default:
                    BaseColor = new Color(0.2f, 0.2f, 0.2f, 1f);
                    break;
            }
            // Renderer.material gives this renderer its own material instance, so the tint does
            // not spread to other objects sharing the same material.
            bellyRend.material.color = BaseColor;
        }

        public void LateUpdate()
        {
            // Unity's overloaded truth test on parentBody also catches a body that has been
            // destroyed, not just a null reference.
            if (ST == null || !parentBody) return;
            // Read fresh every frame, so a drop in progress shrinks the belly back toward the
            // starting scale just as a rise grows it.
            float progress = ST.GrowthProgress(parentBody);
            if (localBelly)
            {
                // Vector3.Lerp clamps progress to 0..1, so the target runs from the starting scale
                // at 0 to (1, 1, 1) at 1. At progress 0.5 it is (0.6, 0.625, 0.75).
                Vector3 target = Vector3.Lerp(new Vector3(0.2f, 0.25f, 0.5f), Vector3.one, progress);
                // Using Time.deltaTime as the lerp factor closes that fraction of the remaining
                // gap each frame, so the scale eases toward the target instead of snapping to it.
                // At 60 frames a second about 1.7% of the gap is covered per frame.
                localBelly.transform.localScale = Vector3.Lerp(localBelly.transform.localScale, target, Time.deltaTime);
            }
        }
    }
}
