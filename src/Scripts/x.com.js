// X profile page, read by the Watch button: the value of this script is the channel it watches,
// from the page's meta tags, the id in its address and the counts that the page shows.
(() => {
    const meta = key => document.querySelector(`meta[property="${key}"], meta[name="${key}"]`)?.content || '';
    const count = pattern => {
        const match = (meta('description') + '\n' + document.body.innerText).match(pattern);
        const units = { K: 1e3, M: 1e6, B: 1e9, '万': 1e4, '亿': 1e8 };
        return match ? Math.round(parseFloat(match[1].replace(/,/g, '')) * (units[match[2].toUpperCase()] || 1)) : 0;
    };
    return {
        title: document.title.split(' (@')[0],
        avatar: meta('og:image'),
        userId: location.pathname.split('/')[1],
        follower: count(/([\d.,]+)\s*([KMB]?)\s*Followers/),
        videoCount: 0,
        articleCount: count(/([\d.,]+)\s*([KMB]?)\s*posts/i),
        description: meta('og:description') || meta('description')
    };
})()
